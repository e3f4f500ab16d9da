/*
 * Do reads the bytes of the named file through IO.BytesFromFile and passes them, along with the
 * stored object, to the callback. Cancel calls the same callback with null bytes instead.
 */
using System;
using UnityEngine;

namespace PELVIREX
{
	public class Request
	{
		public Request(string name, BytesObjMethod method, object obj)
		{
			if (method == null)
			{
				throw new Exception("No method in request");
			}
			// An empty name is only logged, and the request is still built.
			if (string.IsNullOrEmpty(name))
			{
				Debug.Log("The name is null or empty");
			}
			this.obj = obj;
			this.name = name;
			this.method = method;
		}

        public object MyObject
        {
            get
            {
                return obj;
            }
        }

		public void Cancel()
		{
			if (method != null)
			{
				method(null, obj);
			}
		}

		public void Do()
		{
			try
			{
				if (this.method != null)
				{
					this.method(IO.BytesFromFile(name), this.obj);
				}
			}
			catch (Exception ex)
			{
                // Any exception from the read or from the callback is logged and swallowed, so Do
                // never throws.
                Debug.Log("Requested object is null! " + ex);
			}
		}

		private string name;

		private object obj;

		private BytesObjMethod method;
	}
}
