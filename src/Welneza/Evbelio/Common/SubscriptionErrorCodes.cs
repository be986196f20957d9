/*
 * Holds subscription error codes as string constants; the private constructor blocks
 * instantiation.
 */
namespace Welneza.Evbelio.Common
{
    public class SubscriptionErrorCodes
    {
        public const string RequiredReference = "required-reference";
        public const string SimUnAvailable = "sim-unavailable";

        private SubscriptionErrorCodes()
        {
        }
    }
}
