/*
 * Selects which escaping set GetMergeValueTransformersBasedOnType returns; Text gets none.
 */
namespace DocumentBuilder.Contracts;

public enum MergeType
{
    XML,
    HTML,
    Text
}
