/*
 * Web service result contract: a success flag, a WSAPIError and the raw result text.
 */
namespace XSystem
{
    public interface IWSResult
    {
        bool Success();
        WSAPIError Error();
        string RawResult();
    }
}
