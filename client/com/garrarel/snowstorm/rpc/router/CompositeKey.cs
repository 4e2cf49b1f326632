/*
 * Dictionary key for RPCRouter routes: provider class name, procedure name, attribute type and,
 * for exception handlers, the exception type. Registration builds keys from handler method
 * attributes, dispatch builds them from an incoming IRemoteProcedure, and a lookup hits only when
 * all four fields are equal.
 */
using System;
using com.garrarel.snowstorm.rpc.attributes;
using com.garrarel.snowstorm.rpc.messaging;
using com.garrarel.snowstorm.rpc.messaging.exception;

namespace com.garrarel.snowstorm.rpc.router
{
	internal class CompositeKey : IEquatable<CompositeKey>
    {
		public readonly string providerCName;
        public readonly string procedureName;
        public readonly Type attributeType;
		/// <summary>
		/// Mutable because RPCRouter rewrites it with each base type while searching for an
		/// exception handler; since the hash depends on it, a key must not change while it sits in
		/// a dictionary.
		/// </summary>
		public Type exceptionType;

        public CompositeKey(string providerCName, RemoteProcedureAttribute attribute)
        {
			this.providerCName = providerCName;
            procedureName = attribute.procedureName;
            attributeType = attribute.GetType();
			exceptionType = null;
        }

		public CompositeKey(string providerCName, ExceptionHandlerAttribute attribute, Type exceptionType)
        {
			this.providerCName = providerCName;
            procedureName = attribute.procedureName;
            attributeType = attribute.GetType();
			this.exceptionType = exceptionType;
        }

        public CompositeKey(IRemoteProcedure routable)
        {
			providerCName = routable.ProviderCName;
            procedureName = routable.ProcedureName;

			// A set exception overrides the message kind: a response carrying an exception of type
			// X gets attributeType ExceptionHandlerAttribute and exceptionType X, matching
			// [ExceptionHandler] routes for X.
			if (routable.Exception == null)
			{
	            attributeType = routable.RPCAttributeType;
				exceptionType = null;
			}
			else
			{
				attributeType = typeof(ExceptionHandlerAttribute);
				exceptionType = routable.Exception.GetType();
			}
        }

        public bool Equals(CompositeKey other)
		{
			return providerCName == other.providerCName && procedureName == other.procedureName && attributeType == other.attributeType && exceptionType == other.exceptionType;
        }

        public override int GetHashCode()
        {
			int hashCode = providerCName.GetHashCode() ^ procedureName.GetHashCode() ^ attributeType.GetHashCode(); 

			if (exceptionType != null)
			{
				hashCode ^= exceptionType.GetHashCode();
			}

			return hashCode;
        }

		public override bool Equals(object obj)
		{
			bool equals = false;
			if (obj is CompositeKey)
			{
				CompositeKey other = (CompositeKey)obj;
				equals = Equals(other);
			}
			return equals;
		}

		public override string ToString()
		{
			return string.Format("CompositeKey [providerCName={0}, procedureName={1}, attributeType={2}, exceptionType={3}]", providerCName, procedureName, attributeType.Name, (exceptionType != null) ? exceptionType.Name : "null");
		}
	}
}
