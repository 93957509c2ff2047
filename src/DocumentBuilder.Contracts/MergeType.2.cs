/*
 * Lists the merge formats; only XML and HTML get escape transformers.
 */
namespace DocumentBuilder.Contracts
{
    public enum MergeType
    {
        XML,
        HTML,
        Text
    }
}
