/// <summary>
/// Outcome of a server request: request_state tells success, request_data carries the response
/// text or the error message.
/// </summary>
public class RequestResult
{
    public bool request_state;
    public string request_data;

    public RequestResult(bool state, string data)
    {
        request_state = state;
        request_data = data;
    }
}
