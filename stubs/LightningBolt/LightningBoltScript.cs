// Stand-in for the LightningBolt effect (namespace DigitalRuby.LightningBolt): keeps the bolt's ends and mode, draws nothing.
using UnityEngine;

namespace DigitalRuby.LightningBolt
{
    /// <summary>A bolt between two objects; with ManualMode off it would flash by itself.</summary>
    public class LightningBoltScript : MonoBehaviour
    {
        public GameObject StartObject;
        public GameObject EndObject;
        public bool ManualMode;
    }
}
