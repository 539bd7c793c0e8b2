using Pelroza.DBControls;
using Pelroza.DBControls.SqlElements.Expressions;
namespace Pelroza.DaoDialects
{
    /// <summary>
    /// General DaoDialect interface for Customization
    /// </summary>
    public interface IDaoDialect
    {
        /// <summary>
        /// Table Name format for something like MSSQL.
        /// </summary>
        /// <param name="tableName">The Table Name to be formatted</param>
        /// <returns></returns>
        string TableFormat(string tableName);

        /// <summary>
        /// FieldName format for something like MSSQL.
        /// </summary>
        /// <param name="fieldName">The Field Name to be formatted</param>
        /// <returns></returns>
        string FieldFormat(string fieldName);

        /// <summary>
        /// Value format for Dao.in case the value contains some special symbols that would conflict with sql syntax or api
        /// </summary>
        /// <param name="value">The Value to be formatted</param>
        /// <returns></returns>
        string ValueFormat(object value);

        /// <summary>
        /// This Methord would be called when calling the Criterion ToSql() method.
        /// Usually you have no need to override this Methord
        /// </summary>
        /// <param name="criterion"></param>
        /// <returns>Some querysql would like to add some other keywords by creating a new Dialect or inherited from existing dialect</returns>
        string GetQuerySql(Criterion criterion);

        /// <summary>
        /// Get the sql clause with a Table Name and a given NickName(to be used for example)
        /// For example:select * from Table0 TC --(Table0 is the TableName,TC is the NickName)
        /// but there would be no way to be applied in the native query,ignore it or just simply return the table name
        /// </summary>
        /// <param name="tableName">The Table Name</param>
        /// <param name="nickName">The NickName of the Table</param>
        /// <returns></returns>
        string TableWithNickName(string tableName, string nickName);

        /// <summary>
        /// Get the search mark to describe the search mode during sql querying
        /// </summary>
        /// <param name="value">Value to be searched</param>
        /// <param name="Mode">LikeExpressionMode(LEFT,RIGTH,BOTH)[default is Right]</param>
        /// <returns></returns>
        string LikeSearchMark(string value, LikeExpressionMode Mode);

        /// <summary>
        /// Get Sql clause to run identy procedure of insertion
        /// </summary>
        /// <param name="insertion"></param>
        /// <param name="seqName">Sequence Name</param>
        /// <returns></returns>
        string GetSequenceValueSql(Insertion insertion , string seqName);

        /// <summary>
        /// Get Sql clause to read the identity value that the session's last insertion generated
        /// </summary>
        /// <param name="insertion"></param>
        /// <param name="fieldName">Field Name of the identity</param>
        /// <returns></returns>
        string GetIdentityValueSql(Insertion insertion, string fieldName);

        /// <summary>
        /// Get prefix which followed a field to represent a parameter in ole db or odbc select,insert,update things.
        /// It is stongly reconmmended that all kinds of dialect should inherit from an existing dialect or implement the IDaoDialect
        /// </summary>
        /// <returns></returns>
        string GetParamerterPrefix();        
    }
}
