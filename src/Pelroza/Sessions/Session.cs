/*
 * Base class for a database session. It builds Insertion, Criterion, Updation and Deletion
 * objects, runs SQL through the connection, command and adapter that subclasses create, and
 * records recent SQL and the last error. One connection is created lazily and shared by the
 * execute methods. Outside a transaction each call opens and closes it; inside one it stays open
 * and the commands are enlisted. Failures are not thrown: the message is stored in LastError and
 * null, -2 or false is returned.
 */
using System;
using System.Data;
using System.Data.OracleClient;
using System.Collections.Generic;
using Pelroza.Mapping;
using Pelroza.DBControls;
using Pelroza.DBControls.SqlElements;
using Pelroza.SessionFactories;
using Pelroza.DaoDialects;

namespace Pelroza.Sessions
{
    public abstract class Session
    {
        private SessionFactory sessionFactory;

        /// <summary>
        /// Recently executed SQL in the order it was run, kept only when
        /// Configer.IsSaveLastExecutedSql is set; AddSql caps its length at SqlListBuffer.
        /// </summary>
        private List<string> lastSqlList = new List<string>();

        /// <summary>
        /// Cleared at the start of each execute call and set by LastError's setter or a failed
        /// TestConnection, so it reflects the latest operation.
        /// </summary>
        private bool isExistError = false;
        private string lastError = "";

        public SessionFactory SessionFactory
        {
            get { return sessionFactory; }
            set { sessionFactory = value; }
        }

        internal int SqlListBuffer
        {
            get { return sessionFactory.Configer.SqlListBuffer; }
        }





        public List<string> LastSqlList
        {
            get {return lastSqlList; }
        }

        public string LastSqlListString
        {
            // Each entry is followed by CRLF, so two statements give `a\r\nb\r\n`.
            get 
            {
                string returnValue = "";
                foreach (string sql in lastSqlList)
                {
                    returnValue += sql + "\r\n";
                }
                return returnValue;
            }
        }

        /// <summary>
        /// 添加SQL项到最近执行的SQL队列中
        /// </summary>
        /// <param name="sql">SQL语句</param>
        protected void AddSql(string sql)
        {
            if (!sessionFactory.Configer.IsSaveLastExecutedSql) return;
            // When the list is full the oldest entry is dropped first: with a buffer of 3 and
            // three entries, adding a fourth removes the first and the count stays 3.
            if (lastSqlList.Count + 1 > SqlListBuffer)
            {
                lastSqlList.RemoveAt(0);
            }
            lastSqlList.Add(sql);
        }

        /// <summary>
        /// 是否存在操作错误
        /// </summary>
        public bool IsExistError
        {
            get { return isExistError; }
        }

        /// <summary>
        /// 操作中的最后一个错误信息
        /// </summary>
        public string LastError
        {
            get { return lastError; }
            // Setting a message also raises IsExistError, which the execute methods reset to false
            // before each run.
            set 
            {
                isExistError = true;
                lastError = value; 
            }
        }

        /// <summary>
        /// 创建数据插入对象
        /// </summary>
        /// <param name="ClassName">持久化类名称</param>
        /// <returns></returns>
        public Insertion CreateInsertion(string ClassName)
        {
            return new Insertion(this, ClassName);
        }

        /// <summary>
        /// 创建数据查询条件对象
        /// </summary>
        /// <param name="ClassName">持久化类名称</param>
        /// <returns></returns>
        public Criterion CreateCriterion(string ClassName)
        {
            return new Criterion(this, ClassName);
        }

        /// <summary>
        /// 创建数据更新对象
        /// </summary>
        /// <param name="ClassName">持久化类名称</param>
        /// <returns></returns>
        public Updation CreateUpdation(string ClassName)
        {
            return new Updation(this, ClassName);
        }

        /// <summary>
        /// 创建数据删除对象
        /// </summary>
        /// <param name="ClassName">持久化类名称</param>
        /// <returns></returns>
        public Deletion CreateDeletion(string ClassName)
        {
            return new Deletion(this, ClassName);
        }

        internal bool TestConnection()
        {
            // Uses its own new connection rather than the shared one, so the test does not touch
            // an open transaction; a failure is recorded and reported as false.
            IDbConnection icn = GetConnection();
            try
            {
                icn.Open();
                icn.Close();
                return true;
            }
            catch (Exception ex)
            {
                isExistError = true;
                lastError = ex.Message;
                return false;
            }

           
        }
        #region 事务处理相关
        /// <summary>
        /// 连接对象
        /// </summary>
        private IDbConnection icn = null;
        /// <summary>
        /// 事务对象
        /// </summary>
        private IDbTransaction itransaction = null;

        protected IDbConnection Icn
        {
            get { return icn; }
        }

        protected IDbTransaction Transaction
        {
            get { return itransaction; }
        }

        public abstract IDataParameter GetParameter(Field field, object value);
        public abstract IDbConnection GetConnection();
        public abstract IDbCommand GetCommand(string sql, IDbConnection icn);
        public abstract IDbDataAdapter GetDataAdapter(string sql, IDbConnection icn);


        /// <summary>
        /// 初始化连接对象
        /// </summary>
        protected void initialConnection()
        {
            if (icn == null)
            {
                icn = GetConnection();
            }
        }

        /// <summary>
        /// 打开连接对象
        /// </summary>
        protected void openConnection()
        {
            if (icn.State == ConnectionState.Closed)
            {
                icn.Open();
            }
        }

        /// <summary>
        /// 关闭连接对象
        /// </summary>
        protected void closeConnection()
        {
            // Inside a transaction the connection is left open so later commands can share it;
            // errors while closing are ignored.
            try
            {
                if (_tranFlag == 0)
                {
                    icn.Close();
                }
            }
            catch { }
        }

        /// <summary>
        /// Nesting depth of StartTransaction calls. Above zero, commands are enlisted in
        /// itransaction and the connection is kept open.
        /// </summary>
        protected int _tranFlag = 0;

        /// <summary>
        /// 开启事务
        /// </summary>
        public void StartTransaction()
        {
            // Only the outermost call creates the connection and transaction; nested calls just
            // raise the depth.
            if (itransaction == null)
            {
                initialConnection();
                openConnection();
                itransaction = icn.BeginTransaction();
            }
            _tranFlag++;
        }

        /// <summary>
        /// 回滚事务
        /// </summary>
        public void RollBackTransaction()
        {
            // Rollback undoes everything at once, whatever the depth, and zeroes the counter so
            // closeConnection really closes.
            if (itransaction != null)
            {
                itransaction.Rollback();
                itransaction = null;
                _tranFlag = 0;
                closeConnection();
            }
        }

        /// <summary>
        /// 提交事务
        /// </summary>
        public void CommitTransaction()
        {
            // The counter never goes below zero, and the transaction is committed only when it
            // reaches zero. So Start, Start, Commit leaves the work pending until a second Commit.
            if (_tranFlag - 1 >= 0)
            {
                _tranFlag--;
            }
            if (_tranFlag == 0 && itransaction!=null)
            {
                itransaction.Commit();
                itransaction = null;
                closeConnection();
            }
        }

        #endregion

        #region 数据实时操作方法
        /// <summary>
        /// 执行SQL查询，返回第一行，第一列的值，方法名称为：GetCellData
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public object GetCellData(string sql)
        {
            try
            {
                // The SQL is logged before it runs, so a failing statement still appears in
                // LastSqlList.
                this.AddSql(sql);
                isExistError = false;
                initialConnection();
                IDbCommand cmd = GetCommand(sql, icn);
                // While a transaction is open, the command is enlisted in it so it takes part in
                // the uncommitted work.
                if (_tranFlag > 0)
                {
                    cmd.Transaction = itransaction;
                }

                openConnection();
                // Returns the first column of the first row. On any exception the message goes to
                // LastError and null is returned; finally closes the connection unless a
                // transaction holds it.
                return cmd.ExecuteScalar();
            }
            catch (Exception ex)
            {
                isExistError = true;
                LastError = ex.Message;
                return null;
            }
            finally
            {
                closeConnection();
            }

        }

        /// <summary>
        /// 执行SQL查询，将所有数据返回一个DataTable。方法名称为：GetListData
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public DataTable GetListData(string sql)
        {
            try
            {
                AddSql(sql);
                isExistError = false;
                initialConnection();
                IDbDataAdapter oda = GetDataAdapter(sql, icn);
                if (_tranFlag > 0)
                {
                    oda.SelectCommand.Transaction = itransaction;
                }
                DataSet ds = new DataSet();
                openConnection();
                oda.Fill(ds);
                // The adapter fills a new DataSet, and only its first table is returned.
                return ds.Tables[0];
            }
            catch (Exception ex)
            {
                isExistError = true;
                LastError = ex.Message;
                return null;
            }
            finally
            {
                closeConnection();
            }
        }

        /// <summary>
        /// 执行SQL语句，并返回影响结果集的记录数。
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public int Excute(string sql, params IDataParameter[] parameters)
        {
            try
            {
                this.AddSql(sql);
                isExistError = false;
                initialConnection();
                IDbCommand icmd = GetCommand(sql, icn);
                // A null parameter array is skipped, so plain SQL without placeholders can be run.
                if (parameters != null)
                {
                    foreach (IDataParameter p in parameters)
                    {
                        icmd.Parameters.Add(p);
                    }
                }

                if (_tranFlag > 0)
                {
                    icmd.Transaction = itransaction;
                }
                openConnection();
                return icmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                isExistError = true;
                LastError = ex.Message;
                // -2 signals failure, distinct from the row count ExecuteNonQuery returns.
                return -2;
            }
            finally
            {
                closeConnection();
            }

        }
        #endregion

    }
}
