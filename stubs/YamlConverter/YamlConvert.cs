// Stand-in for the YamlConverter package (not served here): serialization handed on to YamlDotNet.
using YamlDotNet.Serialization;

namespace YamlConverter;

public static class YamlConvert
{
    public static string SerializeObject(object value, ISerializer? serializer) =>
        (serializer ?? new SerializerBuilder().Build()).Serialize(value);
}
