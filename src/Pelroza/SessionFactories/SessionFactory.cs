/*
 * Base for database-specific factories. It holds the Configer that sessions read settings from and
 * hands out one Session per thread, created on first use by the subclass's CreateSession.
 */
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

        /// <summary>
        /// A fresh GUID per factory names the thread-local data slot, so two factories used on one
        /// thread keep separate sessions.
        /// </summary>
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
            // The first call on a thread creates and stores the session; later calls on that
            // thread return the same object, along with its transaction state.
            object sessionData = Thread.GetData(Thread.GetNamedDataSlot(InstanceID));
            if (sessionData == null)
            {
                Session session = CreateSession();
                Thread.SetData(Thread.GetNamedDataSlot(InstanceID), session);
                return session;
            }
            else
            {
                return (Session)sessionData;
            }
        }

        /// <summary>
        /// 在派生类中创建数据访问会话
        /// </summary>
        protected abstract Session CreateSession();
    }
}
