/*
 * Offers two choices, None and Base64; None is zero, so it is the default.
 */
namespace Melverel.MB.Common.Security
{
    public enum EncryptMethod {None, Base64}
}
