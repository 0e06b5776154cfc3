/*
 * Exception types for reporting a failed module load, plus a process-wide registry of cleanup
 * handlers run at shutdown. ModuleLoadExceptionHandlerException carries the primary failure as its
 * inner exception and a second failure raised while handling it. It keeps that second failure
 * through serialization and in ToString. ModuleUninitializer is a single instance created by its
 * static constructor. It subscribes to DomainUnload and ProcessExit, and on either event it
 * invokes every handler pushed through AddHandler, under one shared lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Resources;
using System.Security;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Serialization;

namespace ModuleSupport
{
	/// <summary>
	/// Inside ModuleSupport this name hides System.Exception, which is why the other members spell
	/// out System.Exception.
	/// </summary>
	[Serializable]
	class Exception : System.Exception
	{
		protected Exception(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public Exception(string message, System.Exception innerException) : base(message, innerException)
		{
		}

		public Exception(string message) : base(message)
		{
		}
	}

	[Serializable]
	class ModuleLoadException : System.Exception
	{
		public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

		protected ModuleLoadException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public ModuleLoadException(string message, System.Exception innerException) : base(message, innerException)
		{
		}

		public ModuleLoadException(string message) : base(message)
		{
		}
	}

	[Serializable]
	class ModuleLoadExceptionHandlerException : ModuleLoadException
	{

		private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";

		private System.Exception m_Nested;

		/// <summary>
		/// Restores the nested exception from the "NestedException" entry that GetObjectData
		/// writes, so the two names must match.
		/// </summary>
		protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			NestedException = (System.Exception) info.GetValue("NestedException", typeof(System.Exception));
		}

		public ModuleLoadExceptionHandlerException(string message, System.Exception innerException, System.Exception nestedException) : base(message, innerException)
		{
			NestedException = nestedException;
		}

		public System.Exception NestedException
		{
			get
			{
				return m_Nested;
			}
			set
			{
				m_Nested = value;
			}
		}

		/// <summary>
		/// A null message or a missing exception becomes an empty string, so all four placeholders
		/// always get a value.
		/// </summary>
		public override string ToString()
		{
			return string.Format(formatString, GetType(), Message ?? string.Empty, 
				InnerException != null ?  InnerException.ToString() : string.Empty, 
				NestedException != null ? NestedException.ToString() : string.Empty);
		}

		[System.Security.SecurityCritical]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("NestedException", NestedException, typeof(System.Exception));
		}
	}
}

namespace ModuleSupport
{
	internal class ModuleUninitializer : System.Collections.Stack
	{
		[System.Security.SecuritySafeCritical]
		internal void AddHandler(EventHandler handler)
		{
			// Monitor.Enter sets lockTaken only once the lock is held, so the finally block
			// releases the lock only in that case.
			bool lockTaken = false;
			try
			{
				System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
				Monitor.Enter(lockObject, ref lockTaken);
				// The delegate is prepared here so it can later be invoked inside the constrained
				// region in SingletonDomainUnload.
				System.Runtime.CompilerServices.RuntimeHelpers.PrepareDelegate(handler);
				this.Push(handler);
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(lockObject);
				}
			}
		}

		[System.Security.SecurityCritical]
		static ModuleUninitializer()
		{
			// The lock is created before the singleton, so AddHandler has it from the first call.
			lockObject = new object();
			_ModuleUninitializer = new ModuleUninitializer();
		}

		static private object lockObject;

		internal static ModuleUninitializer _ModuleUninitializer;

		[System.Security.SecuritySafeCritical]
		ModuleUninitializer()
		{
			System.EventHandler handler = new System.EventHandler(SingletonDomainUnload);
			System.AppDomain.CurrentDomain.DomainUnload += handler;
			// The same delegate is attached to both events.
			System.AppDomain.CurrentDomain.ProcessExit += handler;
		}

		[System.Security.SecurityCritical]
		[PrePrepareMethod]
		void SingletonDomainUnload(object source, System.EventArgs arguments)
		{
			bool lockTaken = false;
			try
			{
				System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
				Monitor.Enter(lockObject, ref lockTaken);
				// Enumerating a Stack goes from the newest push to the oldest, so handlers run in
				// reverse order of registration. They are not popped, so they run again if the
				// other event also fires.
				IEnumerator enumerator = this.GetEnumerator();
				try
				{
					while (enumerator.MoveNext())
					{
						((System.EventHandler)enumerator.Current).Invoke(source, arguments);
					}
				}
				finally
				{
					IDisposable disposable = enumerator as IDisposable;
					if (disposable != null)
					{
						disposable.Dispose();
					}
				}
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(lockObject);
				}
			}
		}
	}
}
