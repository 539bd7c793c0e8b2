using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace Pelroza
{
    using DaoDialects;
    using DataStruct;
    using DBControls;
    using DBControls.SqlElements;
    using Exceptions;
    using Mapping;
    using UI;
    using Sessions;

    /// <summary>
    /// Data accesser with business object's data field, define CRUD operation
    /// </summary>
    public class BusinessAccess
    {
        private string businessClassName = "";
        private Configer configer = null;
        private Pelroza.DBControls.Criterion criterion = null;
        private Pelroza.UI.UI uiDataConverter = null;
        /// <summary>
        /// Getter for business class name with full path
        /// </summary>
        public string BusinessClassName
        {
            get
            {
                return this.businessClassName;
            }
        }
        /// <summary>
        /// Getter for configer, the configer is responsible for management of configfation
        /// </summary>
        public Configer Configer
        {
            get
            {
                return this.configer;
            }
        }
        /// <summary>
        /// Getter for map information, the map is expressed by the type Mapping
        /// </summary>
        public Pelroza.Mapping.Mapping Map
        {
            get
            {
                // The map is looked up again on every access rather than cached.
                return this.configer.GetMap(this.businessClassName);
            }
        }
        /// <summary>
        /// Getter for Criterion, Criterion is description of SQL like query
        /// </summary>
        public Pelroza.DBControls.Criterion Criterion
        {
            get
            {
                return this.criterion;
            }
        }
        /// <summary>
        /// Reset criterion, it should be used after Query/QueryExists/QueryGet was invoked
        /// </summary>
        public void ResetCriterion()
        {
            this.criterion = this.Session.CreateCriterion(this.businessClassName);
        }
        /// <summary>
        /// Getter for session which used to execute SQL, session can be understanded as database
        /// </summary>
        public Sessions.Session Session
        {
            get
            {
                // A session is requested from the factory on every access. Transactions, queries
                // and LastError in this class all go through this getter.
                return this.configer.SessionFactory.GetSession();
            }
        }
        /// <summary>
        /// Create criterion which is description of SQL like query
        /// </summary>
        /// <returns>If success,return object of Criterion,otherwise,return null and LastError refresh to message in system wide</returns>
        public Pelroza.DBControls.Criterion CreateCriterion()
        {
            return this.Session.CreateCriterion(this.businessClassName);
        }
        /// <summary>
        /// Create deletion which is description of SQL like deletion
        /// </summary>
        /// <returns>If success, return object of Deletion, otherwise, return null and LastError refresh to message in system wide</returns>
        public Pelroza.DBControls.Deletion CreateDeletion()
        {
            return this.Session.CreateDeletion(this.businessClassName);
        }
        /// <summary>
        /// Create insertion which is description of SQL like insertion
        /// </summary>
        /// <returns>If success, return object of Insertion, otherwise, return null and LastError refresh to message in system wide</returns>
        public Insertion CreateInsertion()
        {
            return this.Session.CreateInsertion(this.businessClassName);
        }
        /// <summary>
        /// Create updation which is description of SQL like updation
        /// </summary>
        /// <returns>If success, return object of Updation, otherwise, return null and LastError refresh to message in system wide</returns>
        public Pelroza.DBControls.Updation CreateUpdation()
        {
            return this.Session.CreateUpdation(this.businessClassName);
        }
        /// <summary>
        /// Get UI data, the UI data is used to display business data to controls of user interface
        /// </summary>
        public Pelroza.UI.UI UIDataConverter
        {
            get
            {
                return this.uiDataConverter;
            }
        }
        /// <summary>
        /// Get last error information or set error information in the session
        /// </summary>
        public string LastError
        {
            get
            {
                // The error text is stored on the session, so it is shared with every other user
                // of that session.
                return this.Session.LastError;
            }
            set
            {
                this.Session.LastError = value;
            }
        }
        private BusinessAccess()
        {
        }
        /// <summary>
        /// Creator for instance of BusinessAccess, only can be instanced by Configer.CreateBusinessAccess(businessClassName)
        /// </summary>
        /// <param name="businessClassName">Business class name with namespace</param>
        /// <param name="configer">Configer which is responsible for the managementation of configfation</param>
        public BusinessAccess(string businessClassName, Configer configer)
        {
            this.businessClassName = businessClassName;
            this.configer = configer;
            // The default criterion is created once here and kept across queries until
            // ResetCriterion replaces it.
            this.criterion = this.Session.CreateCriterion(this.businessClassName);
            this.uiDataConverter = new Pelroza.UI.UI(this.configer,this.businessClassName);
        }
        internal Business CreateBusiness(DataRow dataRow,Dictionary<string,RelationJoinFieldID> RowIDs)
        {
            Business biz = this.configer.CreateBusiness(this.BusinessClassName);
            foreach(DataColumn dataColumn in dataRow.Table.Columns)
            {
                string fieldName = dataColumn.ColumnName;
                object fieldValue = dataRow[dataColumn];
                // A column whose lower-cased name is a registered join alias belongs to a
                // many-to-one object, not to biz itself.
                if(RowIDs!=null && RowIDs.ContainsKey(fieldName.ToLower()))
                {
                    RelationJoinFieldID row=RowIDs[fieldName.ToLower()];
                    Pelroza.Mapping.Mapping tableMap = this.configer.GetMap(row.OneClassName);
                    Business oneObj = (Business)TypeChecker.GetPropertyValue(biz,this.Map.GetManyToOne(row.ManyObjName).PropertyName);
                    // The nested object is created on the first join column of its relation and
                    // reused for the remaining columns of the same relation.
                    if(oneObj==null)
                    {
                        oneObj = this.configer.CreateBusiness(tableMap.BusinessName);
                        TypeChecker.SetPropertyValue(biz,this.Map.GetManyToOne(row.ManyObjName).PropertyName,oneObj);
                    }
                    TypeChecker.SetPropertyValue(oneObj,tableMap.GetField(row.OneKeyName).PropertyName,fieldValue);
                    // The one-side object's DataFieldValues is keyed by its own lower-cased
                    // database field name, not by the alias.
                    oneObj.DataFieldValues[tableMap.GetField(row.OneKeyName).FieldName.ToLower()] = fieldValue;
                }
                else if(this.Map.IsFieldExistByFieldName(fieldName))
                {
                    TypeChecker.SetPropertyValue(biz,this.Map.GetFieldByDBFieldName(fieldName).PropertyName,fieldValue);
                    biz.DataFieldValues[fieldName.ToLower()] = fieldValue;
                }
                else
                {
                    // Columns that are neither mapped nor join aliases, such as computed
                    // projections, are kept only in DataFieldValues.
                    biz.DataFieldValues[fieldName.ToLower()] = fieldValue;
                }
            }
            return biz;
        }
        /// <summary>
        /// Query the object by the given primary key values
        /// </summary>
        /// <returns>Return the object with data if success which will be stored in Business.DataFieldValues,otherwise,return null and LastError and Session.LastError refresh to exception message in system wide</returns>
        protected T QueryOne<T>(KeyPairs idValues,bool isRelated) where T : Business
        {
            try
            {
                Pelroza.DBControls.Criterion criterion = this.Session.CreateCriterion(this.businessClassName);
                foreach(KeyValuePair<string,Field> pair in Map.PrimaryKeys)
                {
                    string propertyName = pair.Value.PropertyName;
                    // Every primary key property must appear in idValues. A missing one becomes an
                    // exception that is caught below, so the result is null with LastError set.
                    if(!idValues.ContainsKey(propertyName))
                    {
                        throw new Exception(propertyName + " is null!");
                    }
                    criterion.AddExpression(Restrictions.EQ(propertyName, idValues[propertyName]));
                }
                Dictionary<string,RelationJoinFieldID> relationIDs = new Dictionary<string,RelationJoinFieldID>();
                int aliasNO = 0;
                if(isRelated && this.Map.ManyToOnes.Count>0)
                {
                    foreach(KeyValuePair<string,ForeignKey> pair in this.Map.ManyToOnes)
                    {
                        ForeignKey foreignKey = pair.Value;
                        Pelroza.DBControls.Criterion joinCriterion = this.Session.CreateCriterion(foreignKey.Type);
                        // aliasNO grows once per many-to-one, so each joined table gets its own
                        // alias (Type1, Type2, ...) even when the same class is joined twice.
                        aliasNO ++;
                        foreach(KeyValuePair<string,Field> joinPair in this.configer.GetMap(foreignKey.Type).Fields)
                        {
                            // The alias number is the count of join columns registered so far
                            // across all joins, so aliases stay unique over the whole query. For
                            // example, a first join of three fields yields suffixes 0 to 2, and
                            // the next join starts at 3.
                            string alias = RelationJoinFieldID.relationJoinPrefix + relationIDs.Count.ToString();
                            // Keys are stored lower-cased so that CreateBusiness can find them by
                            // the lower-cased column name the database returns.
                            relationIDs[alias.ToLower()] = new RelationJoinFieldID(foreignKey.PropertyName,foreignKey.Type,joinPair.Value.PropertyName);
                            joinCriterion.AddProjection(Projection.Add(joinPair.Value.PropertyName).AS(alias));
                        }
                        criterion.AddLeftJoinRelation(joinCriterion.AS(foreignKey.Type + aliasNO.ToString())).AddKey(foreignKey.Key,foreignKey.TargetKey);
                    }
                }
                string sql = criterion.ToSql() ;
                DataTable dataTable = this.Session.GetListData(sql);
                // No row and a failed query both give null here, and only the first row is used.
                if(dataTable==null||dataTable.Rows.Count<=0)
                {
                    return null;
                }
                return (T)this.CreateBusiness(dataTable.Rows[0],relationIDs);
            }
            catch(Exception ex)
            {
                // Only these two exact types propagate to the caller. Subclasses and all other
                // exceptions are turned into LastError plus a failure return, a pattern repeated
                // in every method below.
                if(ex.GetType()==typeof(PelrozaConfigerException)||ex.GetType()==typeof(MappingException))
                {
                    throw ex;
                }
                this.LastError = ex.Message;
                return null;
            }
        }
        /// <summary>
        /// Query the objects, must be invoked after Criterion setted
        /// </summary>
        /// <returns>Return the objects with data if success which will be stored in Business.DataFieldValues,otherwise,return null and LastError and Session.LastError refresh to exception message in system wide</returns>
        private T[] _Query<T>(Dictionary<string,RelationJoinFieldID> RowIDs) where T : Business
        {
            try
            {
                // This uses the shared instance criterion as the caller left it. It is not reset
                // afterwards, so ResetCriterion is needed before building a different query.
                string sql = this.criterion.ToSql() ;
                DataTable dataTable = this.Session.GetListData(sql) ;
                // A failed query gives null, while no matching rows give an empty array, so
                // callers can tell the two apart.
                if(dataTable==null)
                {
                    return null;
                }
                T[] objs = new T[dataTable.Rows.Count];
                for(int rowIndex=0;rowIndex<dataTable.Rows.Count;rowIndex++)
                {
                    objs[rowIndex] = (T)this.CreateBusiness(dataTable.Rows[rowIndex],RowIDs);
                }
                return objs;
            }
            catch(Exception ex)
            {
                if(ex.GetType()==typeof(PelrozaConfigerException)||ex.GetType()==typeof(MappingException))
                {
                    throw ex;
                }
                this.LastError = ex.Message;
                return null;
            }
        }
        /// <summary>
        /// Query the objects, must be invoked after Criterion setted
        /// </summary>
        /// <returns>Return the objects with data if success which will be stored in Business.DataFieldValues,otherwise,return null and LastError and Session.LastError refresh to exception message in system wide</returns>
        protected T[] Query<T>() where T : Business
        {
            return _Query<T>(null);
        }
        /// <summary>
        /// Query the objects, must be invoked after Criterion setted
        /// </summary>
        /// <returns>Return the objects with data if success which will be stored in Business.DataFieldValues,otherwise,return null and LastError and Session.LastError refresh to exception message in system wide</returns>
        protected T[] QueryRelated<T>() where T : Business
        {
            try
            {
                // Existing joins are cleared first so that repeated calls do not stack the same
                // joins onto the shared criterion.
                this.criterion.ResetRelations();
                Dictionary<string,RelationJoinFieldID> relationIDs = new Dictionary<string,RelationJoinFieldID>();
                int aliasNO = 0;
                foreach(KeyValuePair<string,ForeignKey> pair in this.Map.ManyToOnes)
                {
                    ForeignKey foreignKey = pair.Value;
                    Pelroza.DBControls.Criterion joinCriterion = this.Session.CreateCriterion(foreignKey.Type);
                    aliasNO ++;
                    foreach(KeyValuePair<string,Field> joinPair in this.configer.GetMap(foreignKey.Type).Fields)
                    {
                        Field field = joinPair.Value;
                        string alias = RelationJoinFieldID.relationJoinPrefix + relationIDs.Count.ToString();
                        relationIDs[alias.ToLower()] = new RelationJoinFieldID(foreignKey.PropertyName,foreignKey.Type,field.PropertyName);
                        joinCriterion.AddProjection(Projection.Add(field.PropertyName).AS(alias));
                    }
                    this.criterion.AddLeftJoinRelation(joinCriterion.AS(foreignKey.Type + aliasNO.ToString())).AddKey(foreignKey.Key,foreignKey.TargetKey);
                }
                // Joined columns are identified by their aliases through relationIDs when the rows
                // are mapped.
                return _Query<T>(relationIDs);
            }
            catch(Exception ex)
            {
                if(ex.GetType()==typeof(PelrozaConfigerException)||ex.GetType()==typeof(MappingException))
                {
                    throw ex;
                }
                this.LastError = ex.Message;
                return null;
            }
        }
        /// <summary>
        /// Query the objects be related about the param, must be invoked after criterion setted
        /// </summary>
        /// <param name="setPropertyName">The set property name in mapping of the param object</param>
        /// <returns>Return true if success,otherwise,return false and LastError and Session.LastError refresh to exception message in system wide</returns>
        public bool QueryGet<T>(Business biz,string setPropertyName,Pelroza.DBControls.Criterion criterion) where T : Business
        {
            try
            {
                // The set mapping supplies both sides: the key read from biz, and the target key
                // that is matched on the associated class.
                string keyPropertyName = this.Map.GetSet(setPropertyName).Key;
                string propPropertyName = this.Map.GetSet(setPropertyName).PropertyName;
                object foreignKeyValue = TypeChecker.GetPropertyValue(biz,keyPropertyName);
                string assClassName = this.Map.GetSet(setPropertyName).Type;
                string assKeyPropertyName = this.Map.GetSet(setPropertyName).TargetKey;
                BusinessAccess ba = new BusinessAccess(assClassName,this.configer);
                if(criterion!=null)
                {
                    // A passed criterion replaces the default one, and the target key restriction
                    // below is added to that same object, so the caller's criterion gains the
                    // restriction.
                    ba.criterion = criterion;
                }
                ba.Criterion.AddExpression(Restrictions.EQ(assKeyPropertyName,foreignKeyValue)) ;
                T[] objs = ba.Query<T>();
                if(objs==null)
                {
                    return false;
                }
                // The property receives the array even when it is empty; only a failed query
                // leaves it untouched.
                TypeChecker.SetPropertyValue(biz,propPropertyName,objs);
                return true;
            }
            catch(Exception ex)
            {
                if(ex.GetType()==typeof(PelrozaConfigerException)||ex.GetType()==typeof(MappingException))
                {
                    throw ex;
                }
                this.LastError = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Query the objects be related about the param
        /// </summary>
        /// <param name="setPropertyName">The set property name in mapping of the param object</param>
        /// <returns>Return true if success,otherwise,return false and LastError and Session.LastError refresh to exception message in system wide</returns>
        public bool QueryGet<T>(Business biz,string setPropertyName) where T : Business
        {
            return this.QueryGet<T>(biz,setPropertyName,null);
        }
        /// <summary>
        /// Insert data into database,need exec sql statements: insert and query([query data from database])
        /// </summary>
        /// <returns>Return true if success,otherwise,return false and LastError and Session.LastError refresh to exception message in system wide</returns>
        public bool Insert(Business biz,params ValueSpecial[] valueSpecialParams)
        {
            // A transaction is opened only when a generator must read or write the database (Inc,
            // Seq, Identity). Guid keys and keys without a generator need none.
            bool isTransaction = false;
            try
            {
                Insertion insertion = this.Session.CreateInsertion(this.BusinessClassName);
                if(valueSpecialParams!=null)
                {
                    foreach(ValueSpecial param in valueSpecialParams)
                    {
                        insertion.ValueSpecials.Add(param);
                    }
                }
                IDaoDialect dialect = this.configer.Dialect;
                foreach(KeyValuePair<string,Field> pair in this.Map.PrimaryKeys)
                {
                    Field field = pair.Value;
                    if(field.IdGenerator==null)
                    {
                        // Keys without a generator are inserted with whatever value biz already
                        // holds.
                        continue;
                    }
                    Type idGeneratorType = field.IdGenerator.GetType();
                    if(idGeneratorType==typeof(GuidGenerator))
                    {
                        string guid = Guid.NewGuid().ToString("N");
                        TypeChecker.SetPropertyValue(biz,field.PropertyName,guid);
                    }
                    else if(idGeneratorType==typeof(IncGenerator))
                    {
                        IncGenerator idGenerator = (IncGenerator)field.IdGenerator;
                        // The id is the value stored before the increment. For example, a stored 7
                        // becomes this row's id and the table then holds 8. The read and the
                        // update run in the same transaction.
                        string incSql = "select "+dialect.FieldFormat(idGenerator.ValueField)+" from "+dialect.TableFormat(idGenerator.IncTableName)+" where "+dialect.FieldFormat(idGenerator.TableField)+"='"+this.Map.TableName + "' and "+dialect.FieldFormat(idGenerator.IdField)+"='"+field.FieldName+"'";
                        if(isTransaction==false)
                        {
                            this.Session.StartTransaction();
                            isTransaction = true;
                        }
                        object incIdObj = this.Session.GetCellData(incSql);
                        if(incIdObj==null)
                        {
                            throw new Exception(this.Session.LastError);
                        }
                        if(this.Session.Excute("update "+dialect.TableFormat(idGenerator.IncTableName)+" set "+dialect.FieldFormat(idGenerator.ValueField)+"="+dialect.FieldFormat(idGenerator.ValueField)+"+1 where "+dialect.FieldFormat(idGenerator.TableField)+"='"+this.Map.TableName + "' and "+dialect.FieldFormat(idGenerator.IdField)+"='"+field.FieldName+"'")<0)
                        {
                            throw new Exception(this.Session.LastError);
                        }
                        TypeChecker.SetPropertyValue(biz,field.PropertyName,incIdObj);
                    }
                    else if(idGeneratorType==typeof(SeqGenerator))
                    {
                        SeqGenerator idGenerator = (SeqGenerator)field.IdGenerator;
                        // The sequence value is fetched before the insert so that the key is
                        // already set on biz when the statement is built.
                        string seqIdSql = dialect.GetSequenceValueSql(insertion,idGenerator.SeqName);
                        if(isTransaction == false)
                        {   
                            this.Session.StartTransaction();
                            isTransaction = true;
                        }
                        object seqIdObj = this.Session.GetCellData(seqIdSql);
                        if(seqIdObj==null)
                        {
                            throw new Exception(this.Session.LastError);
                        }
                        TypeChecker.SetPropertyValue(biz,field.PropertyName,seqIdObj);
                    }
                    else if(idGeneratorType==typeof(IdentityGenenator) && isTransaction==false)
                    {
                        this.Session.StartTransaction();
                        isTransaction = true;
                    }
                }
                IDataParameter[] parameters = null;
                string insertStatement=insertion.ToSql(biz,ref parameters);
                // Excute reports failure with a negative result; the message is then in
                // Session.LastError.
                if(this.Session.Excute(insertStatement,parameters)<0)
                {
                    throw new Exception(this.Session.LastError);
                }
                foreach(KeyValuePair<string,Field> pair in this.Map.PrimaryKeys)
                {
                    Field field = pair.Value;
                    if(field.IdGenerator==null)
                    {
                        continue;
                    }
                    Type idGeneratorType = field.IdGenerator.GetType();
                    if(idGeneratorType==typeof(IdentityGenenator))
                    {
                        object idSeqObj = this.Session.GetCellData(dialect.GetIdentityValueSql(insertion,field.FieldName));
                        if(idSeqObj==null)
                        {
                            throw new Exception(this.Session.LastError);
                        }
                        TypeChecker.SetPropertyValue(biz,field.PropertyName,idSeqObj);
                    }
                }
                if(isTransaction)
                {
                    this.Session.CommitTransaction();
                }
                return true;
            }
            catch(Exception ex)
            {
                if(ex.GetType()==typeof(PelrozaConfigerException)||ex.GetType()==typeof(MappingException))
                {
                    throw ex;
                }
                this.LastError = ex.Message;
                // The rollback happens only if this method opened the transaction.
                if(isTransaction)
                {
                    this.Session.RollBackTransaction();
                }
                return false;
            }
        }
        /// <summary>
        /// Update data to database,need execute Sql statements:update
        /// </summary>
        /// <returns>Return true if success,otherwise,return false and LastError and Session.LastError refresh to exception message in system wide</returns>
        public bool Update(Business biz,params ValueSpecial[] ValueSpecialParams)
        {
            try 
            {
                Updation updation = this.Session.CreateUpdation(this.businessClassName);
                foreach(KeyValuePair<string,Field> pair in this.Map.PrimaryKeys)
                {
                    string primaryKeyPropertyName = pair.Value.PropertyName;
                    object primaryKeyValue = TypeChecker.GetPropertyValue(biz,primaryKeyPropertyName);
                    updation.Criterion.AddExpression(Restrictions.EQ(primaryKeyPropertyName,primaryKeyValue)) ;
                }
                if(ValueSpecialParams!=null)
                {
                    foreach(ValueSpecial param in ValueSpecialParams)
                    {
                        updation.ValueSpecials.Add(param);
                    }
                }
                IDataParameter[] parameters = null;
                string updateStatement = updation.ToSql(biz,ref parameters);
                // An empty statement means there is nothing to update; this returns true without
                // touching the database.
                if(updateStatement=="")
                {
                    return true;
                }
                if(this.Session.Excute(updateStatement,parameters)<0)
                {
                    // On failure the message stays in Session.LastError; nothing is copied here.
                    return false;
                }
                // After a successful write, DataFieldValues is refreshed from the properties for
                // every mapped field, so it matches the values just written.
                foreach(KeyValuePair<string,Field> pair in this.Map.Fields)
                {
                    string propertyName = pair.Value.PropertyName;
                    string fieldName = pair.Value.FieldName;
                    biz.DataFieldValues[fieldName.ToLower()] =  TypeChecker.GetPropertyValue(biz,propertyName);
                }
                return true;
            }
            catch(Exception ex)
            {
                if(ex.GetType()==typeof(PelrozaConfigerException)||ex.GetType()==typeof(MappingException))
                {
                    throw ex;
                }
                this.LastError = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Update data to database,need execute Sql statements:update
        /// </summary>
        /// <returns>Return true if success,otherwise,return false and LastError and Session.LastError refresh to exception message in system wide</returns>
        public bool UpdateSpecial(Pelroza.DBControls.Criterion criterion,params ValueSpecial[] ValueSpecialParams)
        {
            try 
            {
                // Null parameters mean nothing to set and count as success. An empty array still
                // reaches ToSql, and an empty statement also returns true.
                if(ValueSpecialParams==null)
                {
                    return true;
                }
                Updation updation = this.Session.CreateUpdation(this.businessClassName);
                updation.SetCriterion(criterion);
                foreach(ValueSpecial param in ValueSpecialParams)
                {
                    updation.ValueSpecials.Add(param);
                }
                IDataParameter[] parameters = null;
                string updateStatement = updation.ToSql(ref parameters);
                if(updateStatement=="")
                {
                    return true;
                }
                if(this.Session.Excute(updateStatement,parameters)<0)
                {
                    return false;
                }
                return true;
            }
            catch(Exception ex)
            {
                if(ex.GetType()==typeof(PelrozaConfigerException)||ex.GetType()==typeof(MappingException))
                {
                    throw ex;
                }
                this.LastError = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// This returns the number of rows matching all primary keys of biz, or -2 on failure.
        /// </summary>
        public int IsExist(Business biz)
        {
            try
            {
                Pelroza.DBControls.Criterion criterion = this.Session.CreateCriterion(this.businessClassName);
                criterion.AddProjection(Projection.Count());
                foreach(KeyValuePair<string,Field> pair in this.Map.PrimaryKeys)
                {
                    Field field = pair.Value;
                    object value = TypeChecker.GetPropertyValue(biz,field.PropertyName);
                    criterion.AddExpression(Restrictions.EQ(field.PropertyName,value));
                }
                return DataConverter.To<int>(this.Session.GetCellData(criterion.ToSql()));
            }
            catch(Exception ex)
            {
                if(ex.GetType()==typeof(PelrozaConfigerException)||ex.GetType()==typeof(MappingException))
                {
                    throw ex;
                }
                this.LastError = ex.Message;
                return -2;
            }
        }
        /// <summary>
        /// This method throws instead of returning false, so that Save's catch rolls back the whole
        /// graph.
        /// </summary>
        private void saveMe(Business biz)
        {
            // A count of 0 means insert; any positive count means update. A negative count comes
            // from IsExist's failure value.
            int countInDb = this.IsExist(biz);
            if(countInDb<0)
            {
                throw new Exception(this.Session.LastError);
            }
            if(countInDb==0)
            {
                if(!this.Insert(biz))
                {
                    throw new Exception(this.Session.LastError);
                }
            }
            else
            {
                if(!this.Update(biz))
                {
                    throw new Exception(this.Session.LastError);
                }
            }
        }
        /// <summary>
        /// Save data to database,if this business object has manyToOne field,it will save more info to the related businesses and manyToMany
        /// </summary>
        /// <returns>Return true if success,otherwise,return false and LastError and Session.LastError refresh to exception message in system wide</returns>
        public bool Save(Business biz)
        {
            try
            {
                // The parents, biz and all set children are written in one transaction; any
                // exception thrown by saveMe rolls all of them back.
                this.Session.StartTransaction() ;
                // Many-to-one objects are saved first so their target key, possibly just generated
                // on insert, can be copied into biz's foreign key property before biz is saved.
                foreach(KeyValuePair<string,ForeignKey> pair in this.Map.ManyToOnes)
                {
                    ForeignKey foreignKey = pair.Value;
                    object assValue = TypeChecker.GetPropertyValue(biz,foreignKey.PropertyName);
                    if(assValue!=null)
                    {
                        Business assBiz = (Business)assValue;
                        BusinessAccess assAccess = this.configer.CreateBusinessAccess(foreignKey.Type);
                        assAccess.saveMe(assBiz);
                        TypeChecker.SetPropertyValue(biz,foreignKey.Key,TypeChecker.GetPropertyValue(assBiz,foreignKey.TargetKey));
                    }
                }
                this.saveMe(biz);
                // Sets are saved after biz so that biz's key exists and can be written into each
                // child's target key.
                foreach(KeyValuePair<string,ForeignKey> pair in this.Map.Sets)
                {
                    ForeignKey foreignKey = pair.Value;
                    object assValue = TypeChecker.GetPropertyValue(biz,foreignKey.PropertyName);
                    if(assValue!=null)
                    {
                        Business[] assBizs = (Business[])assValue;
                        BusinessAccess assAccess = this.configer.CreateBusinessAccess(foreignKey.Type);
                        foreach(Business assBiz in assBizs)
                        {
                            TypeChecker.SetPropertyValue(assBiz, foreignKey.TargetKey, TypeChecker.GetPropertyValue(biz, foreignKey.Key));
                            assAccess.saveMe(assBiz);
                        }
                    }
                }
                this.Session.CommitTransaction();
                return true;
            }
            catch(Exception ex)
            {
                if(ex.GetType()==typeof(PelrozaConfigerException)||ex.GetType()==typeof(MappingException))
                {
                    throw ex;
                }
                this.LastError = ex.Message;
                this.Session.RollBackTransaction() ;
                return false;
            }
        }
        /// <summary>
        /// Delete data in database
        /// </summary>
        /// <returns>Return true if success,otherwise,return false and SessionLastError refresh to exception message in system wide</returns>
        public bool Delete(Business biz)
        {
            try
            {
                Deletion deletion = this.Session.CreateDeletion(this.businessClassName);
                Pelroza.DBControls.Criterion criterion = deletion.Criterion;
                foreach(KeyValuePair<string,Field> pair in this.Map.PrimaryKeys)
                {
                    string primaryKeyPropertyName = pair.Value.PropertyName;
                    object primaryKeyValue = TypeChecker.GetPropertyValue(biz,primaryKeyPropertyName);
                    // Every primary key must be non-empty, so the deletion is always restricted by
                    // all keys.
                    if(DataConverter.IsEmpty(primaryKeyValue))
                    {
                        throw new Exception("Primary key "+primaryKeyPropertyName+ " is empty!");
                    }
                    criterion.AddExpression(Restrictions.EQ(primaryKeyPropertyName,primaryKeyValue)) ;
                }
                string sql = deletion.ToSql();
                // A zero-row delete still counts as success; only a negative result is failure.
                return this.Session.Excute(sql)>=0;
            }
            catch(Exception ex)
            {
                if(ex.GetType()==typeof(PelrozaConfigerException)||ex.GetType()==typeof(MappingException))
                {
                    throw ex;
                }
                this.LastError = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Get all the ids be related by source tableClassName and ids,the param store result;
        /// the rows of a set whose class has more than one primary key are deleted here by their target key
        /// </summary>
        /// <returns>Return true if success,otherwise,return false and SessionLastError refresh to exception message in system wide</returns>
        private bool GetTableDelIds(string tableClassName,Dictionary<string,UniqueList> delTableIds)
        {
            if(!delTableIds.ContainsKey(tableClassName))
            {
                delTableIds[tableClassName] = new UniqueList() ;
            }
            UniqueList ids = delTableIds[tableClassName];
            if(ids.Count==0)
            {
                return true;
            }
            if(ids.HasAdded)
            {
                ids.HasAdded = false;
                Pelroza.Mapping.Mapping tableMap = this.configer.GetMap(tableClassName);
                foreach(KeyValuePair<string,ForeignKey> pair in tableMap.Sets)
                {
                    ForeignKey foreignKey = pair.Value;
                    if(!delTableIds.ContainsKey(foreignKey.Type))
                    {
                        delTableIds[foreignKey.Type] = new UniqueList();
                    }
                    UniqueList manyAddedToOneIds = delTableIds[foreignKey.Type];
                    Pelroza.DBControls.Criterion manyAddedToOneCriterion = this.Session.CreateCriterion(foreignKey.Type);
                    Pelroza.Mapping.Mapping manyTableMap = this.configer.GetMap(foreignKey.Type);
                    // A child class with a single primary key has its ids collected and is
                    // expanded recursively. A child with several keys cannot be tracked in one id
                    // list, so its rows are deleted here directly by target key.
                    if(manyTableMap.PrimaryKeys.Count==1)
                    {
                        manyAddedToOneCriterion.AddProjection(Projection.Add(manyTableMap.GetFirstPrimaryKey().PropertyName)).AddExpression(Restrictions.InRange(foreignKey.TargetKey,ids.ToArray()));
                        DataTable dataSource = this.Session.GetListData(manyAddedToOneCriterion.ToSql());
                        if(this.Session.IsExistError)
                        {
                            return false;
                        }
                        // dataSource is read only after IsExistError has been checked, so a failed
                        // select never reaches this loop.
                        foreach(DataRow row in dataSource.Rows)
                        {
                            manyAddedToOneIds.Add(row[0]);
                        }
                        if(!this.GetTableDelIds(foreignKey.Type,delTableIds))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        Deletion manyDeletion = this.Session.CreateDeletion(foreignKey.Type);
                        manyDeletion.Criterion.AddExpression(Restrictions.InRange(foreignKey.TargetKey,ids.ToArray()));
                        this.Session.Excute(manyDeletion.ToSql());
                        if(this.Session.IsExistError)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }
        

        /// <summary>
        /// Delete the data have been related, this method base on graph traversal algorithm with loop
        /// </summary>
        /// <returns>Return true if success,otherwise,return false and SessionLastError refresh to exception message in system wide</returns>
        private bool DeleteCascadeWithLoop(Business biz)
        {
            try
            {
                this.Session.StartTransaction() ;
                Dictionary<string,UniqueList> delTableIds = new Dictionary<string,UniqueList>();
                delTableIds[this.businessClassName] = new UniqueList();
                // Only the first primary key of the root object seeds the walk, so this path
                // identifies rows by a single key value.
                delTableIds[this.businessClassName].Add(TypeChecker.GetPropertyValue(biz,this.Map.GetFirstPrimaryKey().PropertyName));
                if(!this.GetTableDelIds(this.businessClassName,delTableIds))
                {
                    throw new Exception(this.Session.LastError);
                }
                List<string> updateStatements = new List<string>();
                List<string> deleteStatements = new List<string>();
                Dictionary<string,bool> delTableDependencyRelated = new Dictionary<string,bool>();
                foreach(KeyValuePair<string,UniqueList> pair in delTableIds)
                {
                    string tableClassName = pair.Key;
                    Pelroza.Mapping.Mapping tableMap = this.configer.GetMap(tableClassName);
                    UniqueList tableIds = pair.Value;
                    if(tableIds.Count==0)
                    {
                        continue;
                    }
                    Updation updation = this.Session.CreateUpdation(tableClassName);
                    
                    Deletion deletion = this.Session.CreateDeletion(tableClassName);
                    deletion.Criterion.AddExpression(Restrictions.InRange(tableMap.GetFirstPrimaryKey().PropertyName,tableIds.ToArray()));
                    // A class with no sets has no rows pointing at it through a set, so it is
                    // deleted immediately and recorded, so later classes skip nulling their keys
                    // to it.
                    if(tableMap.Sets.Count==0)
                    {
                        delTableDependencyRelated[tableClassName] = true;
                        this.Session.Excute(deletion.ToSql());
                        if(this.Session.IsExistError)
                        {
                            throw new Exception(this.Session.LastError);
                        }
                    }
                    else
                    {
                        foreach(KeyValuePair<string,ForeignKey> manyToOnePair in tableMap.ManyToOnes)
                        {
                            ForeignKey manyToOne = manyToOnePair.Value;
                            // Foreign keys that point to another class in this batch are set to
                            // null, unless that class was already deleted earlier in this loop.
                            // This breaks references among the rows about to be deleted, and which
                            // classes are skipped depends on the dictionary's iteration order.
                            if(!delTableDependencyRelated.ContainsKey(manyToOne.Type) &&delTableIds.ContainsKey(manyToOne.Type))
                            {
                                updation.ValueSpecials.Add(ValueSpecial.SetNull(manyToOne.Key)) ;
                            }
                        }
                        // The null update targets exactly the rows the deletion will remove.
                        updation.SetCriterion(deletion.Criterion);
                        IDataParameter[] parameters = null;
                        string updateSql = updation.ToSql(ref parameters);
                        if(updateSql!="")
                        {
                            updateStatements.Add(updateSql);
                        }
                        deleteStatements.Add(deletion.ToSql());
                    }
                    
                }
                // All null updates run before any delete statement, in one transaction.
                updateStatements.AddRange(deleteStatements);
                foreach(string updateStatement in updateStatements)
                {
                    this.Session.Excute(updateStatement);
                    if(this.Session.IsExistError)
                    {
                        throw new Exception(this.Session.LastError);
                    }
                }
                this.Session.CommitTransaction() ;
                return true;
            }
            catch(Exception ex)
            {
                if(ex.GetType()==typeof(PelrozaConfigerException)||ex.GetType()==typeof(MappingException))
                {
                    throw ex;
                }
                this.LastError = ex.Message;
                this.Session.RollBackTransaction() ;
                return false;
            }
        }
        /// <summary>
        /// Delete the data have been related, this method base on recursive algorithm without loop
        /// </summary>
        /// <returns>Return true if success,otherwise,return false and SessionLastError refresh to exception message in system wide</returns>
        private bool DeleteSetsCascadeWithoutLoop(Deletion inDel)
        {
            // Without a cycle among sets, this recursion always ends; DeleteCascade sends any
            // graph with a cycle to DeleteCascadeWithLoop instead.
            Pelroza.Mapping.Mapping tableMap = this.configer.GetMap(inDel.ClassName);
            foreach(KeyValuePair<string,ForeignKey> pair in tableMap.Sets)
            {
                ForeignKey foreignKey = pair.Value;
                Deletion currentDel = this.Session.CreateDeletion(foreignKey.Type);
                // Child rows are selected by subquery: the target key lies in the keys of the
                // parent rows matched by inDel's criterion. Children are deleted depth-first
                // before the parent, so no child is left referencing a deleted row.
                currentDel.Criterion.AddExpression(Restrictions.InCriterion(foreignKey.TargetKey,foreignKey.Key,inDel.Criterion));
                if(!this.DeleteSetsCascadeWithoutLoop(currentDel))
                {
                    return false;
                }
            }
            this.Session.Excute(inDel.ToSql());
            return !(this.Session.IsExistError);
        }
        /// <summary>
        /// Delete the data have been related,this method base on recursive algorithm without loop
        /// </summary>
        /// <returns>Return true if success,otherwise,return false and included message from session to system wide exception message</returns>
        private bool DeleteCascadeWithOutLoop(Business biz)
        {
            try
            {
                this.Session.StartTransaction() ;
                Deletion currentDel = this.CreateDeletion();
                if(this.Map.PrimaryKeys.Count==0)
                {
                    throw new Exception(this.Map.BusinessName +" has no primary keys");
                }
                foreach(KeyValuePair<string,Field> pair in this.Map.PrimaryKeys)
                {
                    Field field = pair.Value;
                    currentDel.Criterion.AddExpression(Restrictions.EQ(field.PropertyName,TypeChecker.GetPropertyValue(biz,field.PropertyName)));
                }
                if(!DeleteSetsCascadeWithoutLoop(currentDel))
                {
                    throw new Exception(this.Session.LastError);
                }
                this.Session.CommitTransaction() ;
                return true;
            }
            catch(Exception ex)
            {
                if(ex.GetType()==typeof(PelrozaConfigerException)||ex.GetType()==typeof(MappingException))
                {
                    throw ex;
                }
                this.LastError = ex.Message;
                this.Session.RollBackTransaction() ;
                return false;
            }
        }
        /// <summary>
        /// This is a depth-first walk over sets that marks every class it visits. Marks are never
        /// removed, so a class reached along two different paths also counts as a loop and selects
        /// the loop-based deletion.
        /// </summary>
        private bool IsDeleteCascadeWithLoop(Dictionary<string,bool> tables,string currentTable)
        {
            tables[currentTable] = true;
            Pelroza.Mapping.Mapping tableMap = this.configer.GetMap(currentTable);
            foreach(KeyValuePair<string,ForeignKey> pair in tableMap.Sets)
            {
                ForeignKey foreignKey = pair.Value;
                if(tables.ContainsKey(foreignKey.Type) || IsDeleteCascadeWithLoop(tables,foreignKey.Type))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Delete the data have been related,recursive algorithm
        /// </summary>
        /// <returns>Return true if success,otherwise,return false and included message from session to system wide exception message</returns>
        public bool DeleteCascade(Business biz)
        {
            Dictionary<string,bool> tables = new Dictionary<string,bool>();
            // The loop-based path handles cycles at the cost of nulling foreign keys first. The
            // recursive path uses nested subqueries and deletes children before parents.
            if(IsDeleteCascadeWithLoop(tables,this.businessClassName))
            {
                return DeleteCascadeWithLoop(biz);
            }
            else
            {
                return DeleteCascadeWithOutLoop(biz);
            }
        }
    }
}
