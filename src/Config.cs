/*
 * Holds the config file path read when the SDK is first initialised.
 */
namespace PS_SDK_Net
{
    public class Config
    {
        public static string ConfigFilePath {get; set;}
    }
}
