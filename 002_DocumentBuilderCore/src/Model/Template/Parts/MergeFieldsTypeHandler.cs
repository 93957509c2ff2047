using Dapper;
using Newtonsoft.Json;
using System.Data;

namespace DocumentBuilder.Core.Model.Template.Parts
{
    /// <summary>
    /// Lets Dapper store a MergeField array as one JSON text column and read it back.
    /// </summary>
    public class MergeFieldsTypeHandler : SqlMapper.TypeHandler<MergeField[]>
    {
        public override void SetValue(IDbDataParameter parameter, MergeField[] value)
        {
            parameter.Value = JsonConvert.SerializeObject(value);
        }

        public override MergeField[] Parse(object value)
        {
            // Throws for a null value.
            return JsonConvert.DeserializeObject<MergeField[]>(value.ToString());
        }
    }
}
