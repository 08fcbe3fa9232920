/*
 * Turns a device library error code into a message for the user. Each known code gets fixed text.
 * Any other value falls to the default case, which returns "Unknown error" with the numeric code,
 * so an unexpected code still yields readable text.
 */
using UHF;

namespace UHFReader288Demo
{
    public static class ErrorHandling
    {
        public static string HandleError(DevControl.tagErrorCode code)
        {
            switch (code)
            {
                case DevControl.tagErrorCode.OK: return "Success";
                case DevControl.tagErrorCode.NotInitialized: return "The device library is not initialized";
                case DevControl.tagErrorCode.InvalidHandle: return "The device is no longer available; search again";
                case DevControl.tagErrorCode.LoginFailed: return "Login failed: wrong user name or password";
                case DevControl.tagErrorCode.NotLoggedIn: return "Log in to the device first";
                case DevControl.tagErrorCode.InvalidParameter: return "Invalid parameter";
                default: return "Unknown error " + (int)code;
            }
        }
    }
}
