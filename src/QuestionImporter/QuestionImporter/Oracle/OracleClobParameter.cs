using System;
using System.Data;
using Dapper;
using Oracle.ManagedDataAccess.Client;

namespace QuestionImporter.Oracle
{
    // Dapper custom parameter: adds the string it holds as an Oracle CLOB, for the long text columns
    public class OracleClobParameter : SqlMapper.ICustomQueryParameter
    {
        private readonly string value;

        public OracleClobParameter(string value)
        {
            this.value = value;
        }

        public void AddParameter(IDbCommand command, string name)
        {
            var parameter = new OracleParameter(name, OracleDbType.Clob)
            {
                Value = (object)value ?? DBNull.Value
            };
            command.Parameters.Add(parameter);
        }
    }
}
