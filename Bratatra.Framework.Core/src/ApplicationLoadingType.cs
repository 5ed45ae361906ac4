/*
 * Declares two loading modes, Local (0) and Product (1).
 */
namespace Bratatra.Framework.Core
{
    public enum ApplicationLoadingType
    {
        Local,
        Product
    }
}
