/*
 * Dapper type handler that writes a value into a parameter as a JSON string and turns a string
 * column value back into the requested type through Json.NET.
 */
using Dapper;
using Newtonsoft.Json;
using System;
using System.Data;

namespace DocumentBuilder.Data
{
    public class JsonTypeHandler : SqlMapper.ITypeHandler
    {
        public void SetValue(IDbDataParameter parameter, object value)
        {
            parameter.Value = JsonConvert.SerializeObject(value);
        }

        public object Parse(Type destinationType, object value)
        {
            return JsonConvert.DeserializeObject(value as string, destinationType);
        }
    }
}
