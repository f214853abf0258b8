// Stand-in for the Firebase app (Firebase.FirebaseApp): the dependency check always reports the platform available.
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus
    {
        Available
    }

    public static class FirebaseApp
    {
        /// <summary>An already completed task giving DependencyStatus.Available.</summary>
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync()
        {
            return Task.FromResult(DependencyStatus.Available);
        }
    }
}
