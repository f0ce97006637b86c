/*
 * Enumerates three kinds of layup item: Layup, Layer and Pass.
 */
namespace TalveLix
{
    public enum LayupItemType
    {
        Layup,
        Layer,
        Pass
    }
}
