/*
 * Runs delegates without blocking the caller. RaiseEvent splits a multicast delegate into its
 * targets. A target that implements ISynchronizeInvoke gets the call on its own thread. Every
 * other target goes through InvokeAsync, which queues DoThreadInvoke on the thread pool with
 * EndInvokeThread as the completion callback. The static constructor sets up both shared delegates
 * before any call.
 */
using System;
using System.Threading;
using System.ComponentModel;

namespace Dispatch
{
	/// <summary>
	/// Класс-обертка
	/// </summary>
	internal class AsyncDispatcher
	{
		private delegate void InvokeHandler(
			Delegate method,
			params object[] args);

		private static InvokeHandler _method;
		
		/// <summary>
		/// Обертка
		/// </summary>
		internal static void InvokeAsync(Delegate method, params object[] args)
		{
			_method.BeginInvoke(method, args, _methodDone, null);
		}

		/// <summary>
		/// Обертка
		/// </summary>
		private static void DoThreadInvoke(Delegate method, object[] args)
		{
			method.DynamicInvoke(args);
		}

		/// <summary>
		/// Обертка
		/// </summary>
		private static void EndInvokeThread(IAsyncResult asyncResult)
		{
			// EndInvoke completes the pooled call and rethrows any exception the handler raised,
			// here on the callback thread; closing the wait handle then releases it.
			_method.EndInvoke(asyncResult);
			asyncResult.AsyncWaitHandle.Close();
		}

		/// <summary>
		/// Обертка
		/// </summary>
		internal static void StartThread(ParameterizedThreadStart start)
		{
			if (start != null)
			{
				Thread thread = new Thread(start);
				// The new thread is a foreground thread, so it keeps the process alive until start
				// returns.
				thread.Start();
			}
		}

		/// <summary>
		/// Обертка
		/// </summary>
		internal static void RaiseEvent(Delegate method, params object[] args)
		{
			if (method == null)
			{
				return;
			}

			foreach (Delegate any in method.GetInvocationList())
			{
				ISynchronizeInvoke instance = any.Target as ISynchronizeInvoke;
				if (instance == null)
				{
					InvokeAsync(any, args);
				}
				else
				{
					instance.BeginInvoke(any, args);
				}
			}
		}

		static AsyncDispatcher()
		{
			_method = new InvokeHandler(DoThreadInvoke);
			_methodDone = new AsyncCallback(EndInvokeThread);
		}

		public AsyncDispatcher(){}
			
		private static AsyncCallback _methodDone;
	}
}
