using Pelroza.Sessions;
using System;
using System.Threading;

namespace Pelroza.SessionFactories
{
    public abstract class SessionFactory
    {
        protected SessionFactory()
        { }

        private Configer configer;
        public Configer Configer
        {
            get { return configer; }
            set { configer = value; }
        }

        private string instanceID = Guid.NewGuid().ToString("N");

        /// <summary>
        /// 实例ID
        /// </summary>
        public string InstanceID
        {
            get { return instanceID; }
        }
        /// <summary>
        /// 获取和工厂相关的唯一的数据访问会话
        /// </summary>
        /// <returns></returns>
        public Session GetSession()
        {
            object SessionData = Thread.GetData(Thread.GetNamedDataSlot(InstanceID));
            if (SessionData == null)
            {
                Session d = CreateSession();
                Thread.SetData(Thread.GetNamedDataSlot(InstanceID), d);
                return d;
            }
            else
            {
                return (Session)SessionData;
            }
        }

        /// <summary>
        /// 在派生类中创建数据访问会话
        /// </summary>
        protected abstract Session CreateSession();
    }
}
