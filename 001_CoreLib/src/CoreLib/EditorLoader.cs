/*
 * Holds a list of IDataPointBucket objects and disposes each of them when it is itself disposed;
 * the flag makes later Dispose calls do nothing.
 */
using Remoting;
using System;
using System.Collections.Generic;
using Seldevel.Model;

namespace CoreLib
{
    [ConstructClass(ConstructType.Public)]
    public class EditorLoader : IDataPointBuckets, IDisposable
    {
        public EditorLoader()
        {
            this.Points = new System.Collections.Generic.List<IDataPointBucket>();
        }
        public EditorLoader(List<IDataPointBucket> points)
        {
            // Keeps the caller's list reference, so changes made through either reference are seen
            // by both.
            this.Points = points;
        }

        private System.Collections.Generic.List<IDataPointBucket> points;
        public System.Collections.Generic.List<IDataPointBucket> Points
        {
            get { return points; }
            set { points = value; }
        }

        private bool disposed;
        protected virtual void PublishGroup(bool disposing)
        {
            if (!disposed)
            {
                // When disposing is false, the object is only marked disposed and no bucket is
                // touched. A null list or a null bucket makes this throw.
                if (disposing)
                {
                    this.Points.ForEach(bucket =>
                        {
                            bucket.Dispose();
                        });
                }
                disposed = true;
            }
        }

        public void Dispose()
        {
            this.PublishGroup(true);
        }
    }
}
