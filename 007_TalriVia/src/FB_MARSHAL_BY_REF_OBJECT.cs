/*
 * Base for remotable objects that never expire on their own: the lease is disabled, and the first
 * Dispose call or the finalizer disconnects the object from remoting.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Serialization.Formatters;

namespace TalriVia
{    
    public abstract class FB_MARSHAL_BY_REF_OBJECT: MarshalByRefObject, IDisposable
    {        
        /// <summary>
        /// Null means no lease, so only Disconnect ends remote access; sealed keeps subclasses from
        /// restoring one.
        /// </summary>
        public sealed override object InitializeLifetimeService()
        {
            return null;
        }

        private void Disconnect()
        {
            RemotingServices.Disconnect((MarshalByRefObject) this);
        }

        #region IDisposable Members
        
        private bool _disposed;
        protected virtual void Dispose(bool disposing)
        {
            // Later calls return early, so the disconnect runs only once.
            if (_disposed)
            {
                return;
            }

            Disconnect();

            _disposed = true;
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        ~FB_MARSHAL_BY_REF_OBJECT()
        {
            Dispose(false);
        }

        #endregion
    }
}
