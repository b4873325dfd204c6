/// <summary>
/// Numbered log categories: response kinds 1 to 3, then request, info, warning and exception.
/// </summary>
public enum LogType
{
    Response       = 1,
    ResponseError  = 2,
    ResponseAdvice = 3,
    Request        = 4,
    Info           = 5,
    Warning        = 6,
    Exception      = 7
}
