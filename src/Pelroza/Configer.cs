/*
 * Holds the runtime setup for the data layer: a session factory, the SQL dialect that matches it,
 * the assembly that holds the business classes, and a registry of mappings keyed by lowercased
 * business class name. Instances come only from the CreateFor* methods, which record the assembly
 * that called them as the business assembly, give the factory a back-reference, and test a
 * connection before returning. Mappings are then registered one at a time or found in bulk by
 * scanning that assembly. GetMap looks them up without regard to case, and CreateBusiness and
 * CreateBusinessAccess use the mapped names to build objects by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;
using Pelroza.DaoDialects;
using Pelroza.Exceptions;
using Pelroza.Properties;
using Pelroza.SessionFactories;

namespace Pelroza
{
    /// <summary>
    /// 配置器
    /// </summary>
    public class Configer
    {
        #region Fields

        private SessionFactory sessionFactory;
        private IDaoDialect dialect;
        private Assembly businessAssembly;
        private Encoding encoding = Encoding.Default;
        /// <summary>
        /// Defaults to true and is only stored here; the setter applies no rule.
        /// </summary>
        private bool isSaveLastExecutedSql = true;
        /// <summary>
        /// Starts at 10, and the SqlListBuffer setter keeps it within 1 to 100.
        /// </summary>
        private int sqlListBuffer = 10;
        /// <summary>
        /// Keys are always the ToLower form of the business name, so "Order" and "order" share one
        /// entry, while the Mapping keeps the name as it was given.
        /// </summary>
        private SortedDictionary<string, Mapping.Mapping> maps = new SortedDictionary<string, Mapping.Mapping>();

        #endregion

        //防止实例化
        private Configer() { }

        #region Properties

        public SessionFactory SessionFactory
        {
            get { return sessionFactory; }
            set { sessionFactory = value; }
        }

        public Encoding Encoding
        {
            get { return encoding; }
            set { encoding = value; }
        }

        public IDaoDialect Dialect
        {
            get { return dialect; }
            set { dialect = value; }
        }

        public Assembly BusinessAssembly
        {
            get { return businessAssembly; }
            set { businessAssembly = value; }
        }

        public bool IsSaveLastExecutedSql
        {
            get { return isSaveLastExecutedSql; }
            set { isSaveLastExecutedSql = value; }
        }

        /// <summary>
        /// 保存已执行sql语句的数量（1至100，超出范围时为10）
        /// </summary>
        public int SqlListBuffer
        {
            get { return sqlListBuffer; }
            set
            {
                // Out-of-range input is not rejected but reset to the default, so 0 or 101 both
                // store 10, while 100 is kept.
                if (value <= 0 || value > 100)
                {
                    sqlListBuffer = 10;
                    return;
                }
                sqlListBuffer = value;
            }
        }

        public SortedDictionary<string, Mapping.Mapping> Maps
        {
            get { return maps; }
        }

        #endregion

        #region Business

        /// <summary>
        /// Lowercases the name before both the check and the read, so lookup ignores case, and an
        /// unregistered name throws PelrozaConfigerException instead of KeyNotFoundException.
        /// </summary>
        public Mapping.Mapping GetMap(string className)
        {
            if (!maps.ContainsKey(className.ToLower()))
            {
                throw new PelrozaConfigerException(string.Format(Resources.ConfigerGetMapErrorMsg, className));
            }
            return maps[className.ToLower()];
        }

        public Business CreateBusiness(string businessClassName)
        {
            try
            {
                // The full type name comes from the mapping, and Assembly.CreateInstance returns
                // null when no such type exists.
                Business business = (Business)businessAssembly.CreateInstance(GetMap(businessClassName).GetBusinessClassFullName());
                if (business == null)
                {
                    // A null result is turned into an exception so that it reaches the same
                    // wrapping catch as a failed constructor or a failed cast.
                    throw new Exception();
                }
                return business;
            }
            catch (Exception ex)
            {
                // GetMap runs again here, so when the name was never mapped, this call throws the
                // missing-map exception and that is what the caller receives, not the
                // create-business one.
                throw new PelrozaConfigerException(string.Format(Resources.CreateBusinessErrorMsg, GetMap(businessClassName).BusinessNamespace + "." + businessClassName), ex);
            }
        }

        public BusinessAccess CreateBusinessAccess(string businessClassName)
        {
            try
            {
                Mapping.Mapping map = GetMap(businessClassName);
                // The type name is the mapping's namespace joined to its access class name with a
                // dot, for example "App.Biz" and "OrderAccess" give "App.Biz.OrderAccess". The
                // lookup is case-sensitive and passes no constructor arguments.
                return (BusinessAccess)businessAssembly.CreateInstance(map.BusinessNamespace + "." + map.BusinessAccessName, false, BindingFlags.CreateInstance, null, null, null, null);
            }
            catch (Exception ex)
            {
                throw new PelrozaConfigerException(string.Format(Resources.CreateBusinessAccessErrorMsg, businessClassName), ex);
            }
        }

        #endregion

        #region Create

        /// <summary>
        /// The factory gets its Configer reference before any session is asked for. The connection
        /// test runs last, so a configer that cannot reach the database is never returned; the
        /// exception carries the session's LastError text.
        /// </summary>
        private static Configer Create(Assembly businessAssembly, SessionFactory sessionFactory, IDaoDialect dialect)
        {
            Configer configer = new Configer();
            configer.businessAssembly = businessAssembly;
            configer.sessionFactory = sessionFactory;
            configer.dialect = dialect;
            configer.SessionFactory.Configer = configer;
            if (!configer.sessionFactory.GetSession().TestConnection())
            {
                throw new PelrozaConfigerException(configer.sessionFactory.GetSession().LastError);
            }
            return configer;
        }

        public static Configer CreateForSqlite(string assemblyFilePath, string dbFilePath)
        {
            // GetCallingAssembly here gives the assembly of the code that called CreateForSqlite,
            // and that assembly is later searched for business and access types.
            return Create(Assembly.GetCallingAssembly(), new Sqlite3SessionFactory(assemblyFilePath, dbFilePath), new Sqlite3Dialect());
        }

        public static Configer CreateForMysql(string assemblyFilePath, string host, string db, string uid, string pwd)
        {
            return Create(Assembly.GetCallingAssembly(), new MySqlSessionFactory(assemblyFilePath, host, db, uid, pwd), new MySqlDialect());
        }

        public static Configer CreateForOracle(string dataSouece, string userId, string pwd)
        {
            return Create(Assembly.GetCallingAssembly(), new OracleSessionFactory(dataSouece, userId, pwd), new OracleDialect());
        }

        public static Configer CreateForMssql(string dataSource, string db, bool isIntegratedSecurity, string uid, string pwd)
        {
            return Create(Assembly.GetCallingAssembly(), new MssqlSessionFactory(dataSource, db, isIntegratedSecurity, uid, pwd), new MssqlDialect());
        }

        public static Configer CreateForAccess(string filePath, string password)
        {
            // Unlike the other factories, this one takes a Configer argument first, and null is
            // passed for it.
            return Create(Assembly.GetCallingAssembly(), new AccessSessionFactory(null, filePath, password), new AccessDialect());
        }

        #endregion

        #region Mapping

        public void AddMapping(string businessNamespace, string businessName, string businessAccessName, string mapFilePath)
        {
            // The duplicate check uses the lowercased name, so registering "Order" after "order"
            // throws.
            if (maps.ContainsKey(businessName.ToLower()))
            {
                throw new PelrozaConfigerException(string.Format(Resources.RepeatAddMappingErrorMsg, businessName));
            }
            Mapping.Mapping map = new Mapping.Mapping(businessNamespace, businessName, businessAccessName);
            if (!map.LoadFile(mapFilePath))
            {
                // The map is added only after it loads, so a failed file leaves the registry as it
                // was.
                throw new Exception(map.LastError);
            }
            Maps.Add(businessName.ToLower(), map);
        }

        public void AddMappingByXml(string businessNamespace, string businessName, string businessAccessName, string mapXml)
        {
            if (maps.ContainsKey(businessName.ToLower()))
            {
                throw new PelrozaConfigerException(string.Format(Resources.RepeatAddMappingErrorMsg, businessName));
            }
            Mapping.Mapping map = new Mapping.Mapping(businessNamespace, businessName, businessAccessName);
            if (!map.LoadXml(mapXml))
            {
                throw new Exception(map.LastError);
            }
            Maps.Add(businessName.ToLower(), map);
        }

        public void AddMappings(string businessNamespace, string mapFilesDir)
        {
            // Only one trailing backslash is removed, for example "C:\maps\" becomes "C:\maps".
            if (mapFilesDir.LastIndexOf('\\') == mapFilesDir.Length - 1)
            {
                mapFilesDir = mapFilesDir.Substring(0, mapFilesDir.Length - 1);
            }
            if (!Directory.Exists(mapFilesDir))
            {
                throw new Exception(mapFilesDir + " is not exists!");
            }
            Type[] types = businessAssembly.GetTypes();
            // Matches any type whose full name starts with the namespace and a dot, so types in
            // nested namespaces such as "App.Biz.Sub.Order" also match "App.Biz", yet all of them
            // are registered under the given namespace.
            Regex regex = new Regex("^" + Regex.Escape(businessNamespace + "."));
            foreach (Type type in types)
            {
                if (regex.IsMatch(type.FullName))
                {
                    // Dots in the full name become underscores, so App.Biz.Order looks for
                    // "App_Biz_Order_mapping.xml". Types without such a file, including the access
                    // classes themselves, are skipped. Two matched types that share a simple name
                    // make AddMapping throw.
                    string mapFilePath = Path.Combine(mapFilesDir, type.FullName.Replace(".", "_") + "_mapping.xml");
                    if (File.Exists(mapFilePath))
                    {
                        AddMapping(businessNamespace, type.Name, type.Name + "Access", mapFilePath);
                    }
                }
            }
        }

        public void AddResourseMappings(string businessNamespace)
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            // The resource base name is the calling assembly's simple name, the part of FullName
            // before the first comma, followed by ".Properties.Resources".
            string resourceBaseName = callingAssembly.FullName.Split(new char[] { ',' })[0] + ".Properties.Resources";
            ResourceManager resourceManager = new ResourceManager(resourceBaseName, callingAssembly);
            Type[] types = businessAssembly.GetTypes();
            Regex regex = new Regex("^" + Regex.Escape(businessNamespace + "."));
            foreach (Type type in types)
            {
                if (regex.IsMatch(type.FullName))
                {
                    string mapXml = "";
                    try
                    {
                        // The resource key is the file name from AddMappings without ".xml", for
                        // example "App_Biz_Order_mapping".
                        mapXml = resourceManager.GetString(type.FullName.Replace(".", "_") + "_mapping");
                        if (mapXml == null || mapXml == "")
                        {
                            throw new Exception();
                        }
                    }
                    catch
                    {
                        // A missing or empty resource, or any lookup exception, skips the type.
                        // AddMappingByXml sits outside the try, so its duplicate or parse errors
                        // still propagate.
                        continue;
                    }
                    AddMappingByXml(businessNamespace, type.Name, type.Name + "Access", mapXml);
                }
            }
        }

        #endregion
    }
}
