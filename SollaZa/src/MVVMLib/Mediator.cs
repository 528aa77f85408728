/*
 * Routes string-keyed messages to callbacks: NotifyColleagues passes its argument to each callback
 * stored under that message, and a message with no registrations is ignored.
 */
using System;

namespace SollaZa.MVVMLib
{
	public class Mediator
	{
		MultiDictionary<string, Action<object>> internalList = new MultiDictionary<string,Action<object>>();

		public void Register(string message, Action<object> callback)
		{

            internalList.AddValue(message, callback);
		}

		public void NotifyColleagues(string message, object args)
		{
            if (!internalList.ContainsKey(message))
            {
                return;
            }

            foreach (var callback in internalList[message])
            {
                callback(args);
            }
		}

	}
}
