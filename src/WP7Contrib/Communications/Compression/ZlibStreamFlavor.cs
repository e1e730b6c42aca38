/*
 * Selects the ZLIB, DEFLATE or GZIP stream format, each with its own explicit value.
 */
namespace WP7Contrib.Communications.Compression
{
    internal enum ZlibStreamFlavor { ZLIB = 1950, DEFLATE = 1951, GZIP = 1952 }
}
