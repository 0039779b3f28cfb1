/*
 * Records a failed login as an analytics event that holds the exception's message, its runtime
 * type name and a LoginErrorType category.
 */
using System;
using Weldeza.Core.Login;
using Weldeza.Networking.Exceptions;
using Weldeza.Shared.Analytics;

namespace Weldeza.Core.Analytics.Events;

public sealed record LoginErrorEvent : IAnalyticsEvent
{
    public string Message { get; }
    
    public string ExceptionType { get; }
    
    public LoginErrorType Type  { get; }
    
    public LoginErrorEvent(Exception ex)
    {
        Message = ex.Message;
        ExceptionType = ex.GetType().Name;
        // Arms are tried in order: UnauthorizedException first, then any LoginException supplies
        // its own Type, and everything else becomes Unknown.
        Type = ex switch
        {
            UnauthorizedException => LoginErrorType.Unauthorized,
            LoginException loginErrorException => loginErrorException.Type,
            _ => LoginErrorType.Unknown
        };
    }
}
