/*
 * Lists power states; with no explicit values, OFF is 0 through UNKNOWN at 3.
 */
namespace ps3tmapiInterface
{
    public enum PowerStatus
    {
        OFF,
        ON,
        SUSPENDED,
        UNKNOWN
    }
}
