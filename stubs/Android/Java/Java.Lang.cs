/* Stand-in for Mono.Android's Java.Lang (the host, not rebuilt): the peer base class every Android
 * object derives from, with a handle that is non-zero while the object lives, and the few Java
 * language types the project names (ICharSequence, String, IRunnable, Runnable). */
using System;
using System.Threading;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IJavaObject, IDisposable
    {
        private static long _nextHandle;
        private IntPtr _handle;

        public Object()
        {
            _handle = new IntPtr(Interlocked.Increment(ref _nextHandle));
        }

        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
            _handle = handle != IntPtr.Zero ? handle : new IntPtr(Interlocked.Increment(ref _nextHandle));
        }

        /// <summary>Non-zero until the object is disposed.</summary>
        public IntPtr Handle => _handle;

        public bool IsDisposed => _handle == IntPtr.Zero;

        public void Dispose()
        {
            if (_handle == IntPtr.Zero)
            {
                return;
            }

            Dispose(true);
            _handle = IntPtr.Zero;
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public interface ICharSequence : IJavaObject
    {
        int Length();

        char CharAt(int index);
    }

    public class String : Object, ICharSequence
    {
        private readonly string _value;

        public String(string value)
        {
            _value = value ?? string.Empty;
        }

        public int Length()
        {
            return _value.Length;
        }

        public char CharAt(int index)
        {
            return _value[index];
        }

        public override string ToString()
        {
            return _value;
        }
    }

    public interface IRunnable : IJavaObject
    {
        void Run();
    }

    public class Runnable : Object, IRunnable
    {
        private readonly Action _action;

        public Runnable(Action action)
        {
            _action = action;
        }

        public virtual void Run()
        {
            _action?.Invoke();
        }
    }
}
