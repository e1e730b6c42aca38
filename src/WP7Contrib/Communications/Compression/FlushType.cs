/*
 * Lists flush levels from None to Finish, with the values zero to four.
 */
namespace WP7Contrib.Communications.Compression
{
    enum FlushType
    {
        None,
        Partial,
        Sync,
        Full,
        Finish,
    }
}
