using System.Collections.Generic;
using System.Linq;
using Matrix.Xml;


namespace Matrix.Xmpp.Compression
{
	public class Compression: XmppXElement
	{
		/// <summary>
		/// Adding a method already present does nothing, so duplicates are never created.
		/// </summary>
		public void AddMethod(Methods method)
        {
            // The stream feature form needs CompressionMethodElement children, other forms need
            // Method children, so the runtime type picks the child.
            if (!this.Supports(method))
            {
                // depending on the type of the compression element we either
                // add compression methods or compress methods as we may deal
                // with a compression stream feature or a compression element
                if (this.GetType() == typeof(Matrix.Xmpp.Stream.Features.Compression))
                    this.Add(new CompressionMethodElement(method));
                else
                    this.Add(new Method(method));
            }
        }
		
		
		public bool Supports(Methods method)
        {
            return GetMethodElements().Any(e => e.CompressionMethod == method);
        }



        /// <summary>
        /// Only Method children are found here, so Supports on the stream feature form depends on
        /// CompressionMethodElement deriving from Method.
        /// </summary>
        internal IEnumerable<Method> GetMethodElements()
        {
            return this.Elements<Method>();
        }
	}
}
