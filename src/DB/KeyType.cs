/*
 * Supplies four fixed string labels, one per value kind: text, boolean, long and integer.
 */
namespace Melverel.MB.Common.DB
{
    public static class KeyType
    {
        public static readonly string STRING = "String";
        public static readonly string BOOLEAN = "Boolean";
        public static readonly string LONG = "Long";
        public static readonly string INTEGER = "Int";
    }
}
