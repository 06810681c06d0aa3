using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;
using Matrix;
using Matrix.License;

namespace Matrix.Xml
{
    public class XmppStreamParser
    {
		// Events
		public event EventHandler<StanzaEventArgs> OnStreamStart;
		public event EventHandler<EventArgs> OnStreamEnd;
		public event EventHandler<StanzaEventArgs> OnStreamElement;
		public event EventHandler<ExceptionEventArgs> OnStreamError;
		public event EventHandler<ExceptionEventArgs> OnError;
		
		// Private member variables
		private readonly Encoding encoding = Encoding.UTF8;
		
		private readonly CodecBase parser = new Utf8Decoder();
		private readonly NamespaceManager nsmgr = new NamespaceManager();
				
		private ByteChunkBuffer buffer = new ByteChunkBuffer();
		
		private LicenseManager license = new LicenseManager();
								
		private int depth = 0;
		
		private XmppXElement root = null;
		private XmppXElement current = null;
	
		private bool isCData = false;
		
		// Methods		
		public void Reset()
		{
			this.depth = 0;
			this.root = null;
			this.current = null;
			
			this.isCData = false;
			
			this.buffer = null;
			this.buffer = new ByteChunkBuffer();

			this.nsmgr.ClearAndReset();
		}
					
		
		/// <summary>
		/// Gets the current depth of the XML parser.
		/// </summary>
		public long Depth
		{
			get { return this.depth; }
		}
		
				
		/// <summary>
		/// Writes the specified buffer to the parser.
		/// </summary>
		/// <param name="buf">The buffer.</param>
		/// <param name="offset">The offset.</param>
		/// <param name="length">The length.</param>
        public void Write(byte[] buf, int offset, int length)
        {
        	// If length is 0, there's nothing to do
        	if(length == 0) {
        		return;
        	}
        	
            // Copy the incoming bytes.
            byte[] byteBuffer = new byte[length];
            Buffer.BlockCopy(buf, offset, byteBuffer, 0, length);
            
            // Copy this buffer to our queue in case we need more input from the stream.
            buffer.Append(byteBuffer);
                		
			// The whole unconsumed backlog is reparsed on each call, so a token split across two
			// network reads is completed once its remaining bytes arrive.
			byte[] cBuffer = buffer.ToByteArray();	
			XmlToken state;		
			// Holds the start of the next unparsed token. On a partial token it stays there, so
			// the finally block keeps those bytes for the next call.
			int reparse = 0;
            ParseCursor position = new ParseCursor();
	
	        try
	        {
				while(reparse < cBuffer.Length)
				{
	
		            // The CDATA flag survives between calls, so a section split across reads is
		            // tokenized as CDATA when parsing resumes.
		            if(this.isCData)
		            {
		                state = parser.XmlCdataTok(cBuffer, reparse, cBuffer.Length, position);
		            }
		            else
		            {
		                state = parser.XmlContentTok(cBuffer, reparse, cBuffer.Length, position);
		            }
	
		            switch(state)
		            {
                        case XmlToken.XML_DECL:
                            break;
                            
						// Not an error: the token is incomplete, so parsing waits for more input
						// and the leftover bytes stay buffered.
						case XmlToken.PartialToken:
						case XmlToken.PartialChar:
						case XmlToken.ExtensibleToken:
							return;
	
						// A self-closing tag opens and closes in one token. A self-closing root
						// therefore raises stream start and stream end back to back.
						case XmlToken.EMPTY_ELEMENT_NO_ATTS:
						case XmlToken.EMPTY_ELEMENT_WITH_ATTS:
							{
								this.HandleStartElement(cBuffer, reparse, position, state);
								this.HandleEndElement(cBuffer, reparse, position, state);
							}
							break;

						case XmlToken.START_TAG_NO_ATTS:
						case XmlToken.START_TAG_WITH_ATTS:
							{
								this.HandleStartElement(cBuffer, reparse, position, state);
							}
							break;

						case XmlToken.END_TAG:
							{
								this.HandleEndElement(cBuffer, reparse, position, state);
							}
							break;
							
						case XmlToken.DATA_CHARS:
						case XmlToken.DATA_NEWLINE:
							{
								this.AddText(encoding.GetString(cBuffer, reparse, position.GetEndIndex() - reparse));
							}
							break;
							
						case XmlToken.MAGIC_ENTITY_REF:
						case XmlToken.CHAR_REF:
							{
								// &     &amp;
								// "     &quot;
								// '     &apos;
								// <     &lt;
								// >     &gt;
								
								char[] c = { position.GetStartChar() };
								this.AddText(new String(c));
							}
							break;
							
						case XmlToken.CHAR_PAIR_REF:
							{
								// Char pairs are for reference desc only that don't fit in one 16-bit code unit.
								char[] c = { position.GetStartChar(), position.GetEndChar() };
								this.AddText(new String(c));
							}
							break;

						case XmlToken.COMMENT:
							{
								if(this.current != null)
								{
									// Offsets scale by the codec's minimum character width. With
									// one byte per char, "<!--x-->" is 8 bytes: index is reparse +
									// 4 and length is 8 - 7 = 1.
									int index = reparse + 4 * this.parser.GetMinBytesPerChar();             // Move index past '<!--'.
									int len = position.GetEndIndex() - reparse - 7 * this.parser.GetMinBytesPerChar();  // Minus 7 accounts for <!----> quotes.
								
									string comment = encoding.GetString(cBuffer, index, len);

									this.current.Add(new XComment(comment));
								}
							}
							break;
							
						case XmlToken.CDATA_SECT_OPEN:
							{
								this.isCData = true;
							}
							break;
							
						case XmlToken.CDATA_SECT_CLOSE:
							{
								this.isCData = false;
							}
							break;

						case XmlToken.ENTITY_REF:
						case XmlToken.PI:
							{
								throw new NotImplementedException("NExpat.Match Received: " + state);
							}
					}
					
					// Advancing only after a token is handled means an exception leaves reparse at
					// the failing token, and only the bytes before it are discarded.
					reparse = position.GetEndIndex();
				}
	
			}
			catch(Exception ex)
			{
				if(this.OnStreamError != null) {
					this.OnStreamError(this, new ExceptionEventArgs(ex));
				}
			}
			finally
			{
				// Don't forget to dequeue the bytes we have processed
				buffer.Discard(reparse);
			}
        }

		/// <summary>
		/// Handles the start element.
		/// </summary>
		/// <param name="buf">The buf.</param>
		/// <param name="pos">The pos.</param>
		/// <param name="position">The position.</param>
		/// <param name="state">The state.</param>
		private void HandleStartElement(byte[] buf, int pos, ParseCursor position, XmlToken state)
		{
			// Depth and namespace scope are entered for every start tag, including self-closing
			// ones, and HandleEndElement undoes both.
			this.depth++;
						
			string name;
            string newAttr;
            string prefix;
			
			// need to manually create namespace declarations
			Dictionary<string, string> attribs = new Dictionary<string, string>();
			
			this.nsmgr.PushScope();

			if(state == XmlToken.START_TAG_WITH_ATTS || state == XmlToken.EMPTY_ELEMENT_WITH_ATTS)
			{

                int i;
                for(i = 0; i < position.GetCount(); i++)
				{
                    int start = position.GetStartOffset(i);                // Attribute name bounds.
                    int length = position.GetEndOffset(i) - start;
                    
					name = encoding.GetString(buf, start, length);

                    start = position.GetValueStart(i);                    // Value bounds, without the quotes.
                    length = position.GetValueEnd(i) - start;
                    
                    // GetAttString returns null for an empty or incomplete value. LINQ to XML
                    // treats a null attribute value as removal, so such attributes end up absent.
                    newAttr = this.GetAttString(buf, start, length);
				
					// Check for namespace
					if(name.StartsWith("xmlns:")) {
						int j = name.IndexOf(':');
						prefix = name.Substring(j + 1);
						
						this.nsmgr.AddToCurrentScope(prefix, newAttr);
						
						attribs.Add(name, newAttr);
					}
					else if(name == "xmlns") {
						this.nsmgr.AddToCurrentScope(String.Empty, newAttr);
						
						attribs.Add(name, newAttr);
					}
					else {
						attribs.Add(name, newAttr);
					}
				}
			}
			
			// Skips the leading '<', which is one character wide in the codec's encoding. The
			// cursor's start index is where the name ends.
			name = encoding.GetString(buf, pos + this.parser.GetMinBytesPerChar(), position.GetNameEnd() - pos - this.parser.GetMinBytesPerChar());
			int indexOf = name.IndexOf(':');
			prefix = null;
			
			if(indexOf > 0)
			{
				prefix = name.Substring(0, indexOf);
				name = name.Substring(indexOf + 1);			
				newAttr = this.nsmgr.FindValue(prefix);
			}
			else
			{
				newAttr = this.nsmgr.GetRootValue();
			}
			
            XmppXElement element = Factory.GetElement(prefix, name, newAttr);

            // Add all attributes
            foreach(string key in attribs.Keys)
            {
                indexOf = key.IndexOf(':');
                
                if(indexOf > 0) {
					prefix = key.Substring(0, indexOf);
					name = key.Substring(indexOf + 1);			
					newAttr = this.nsmgr.FindValue(prefix);
					
					if(key.StartsWith("xmlns:")) {
						element.SetAttributeValue(XNamespace.Xmlns + name, attribs[key]);
					}
					else if(prefix == "xml") {
						element.SetAttributeValue(XNamespace.Xml + name, attribs[key]);
					}
					else {
						element.SetAttributeValue(XName.Get("{" + newAttr + "}" + name), attribs[key]);
					}
                }
                else {
					element.SetAttributeValue(XName.Get(key, String.Empty), attribs[key]);
                }
			}

			// The first start tag is the stream root. It is reported but never becomes current, so
			// each child of the root starts a stanza with no parent.
			if(this.root == null)
			{
				this.root = element;
				this.RaiseStreamStart(this.root);
			}
			else
			{
				// current is null at stanza level, so a new stanza is left detached and later
				// delivered on its own.
				if(this.current != null)
				{
					this.current.Add(element);
				}
				this.current = element;
			}
		}


		/// <summary>
		/// Handles the end element.
		/// </summary>
		/// <param name="buf">The buf.</param>
		/// <param name="pos">The pos.</param>
		/// <param name="position">The position.</param>
		/// <param name="state">The state.</param>
		private void HandleEndElement(byte[] buf, int pos, ParseCursor position, XmlToken state)
		{
			this.depth--;
			
			this.nsmgr.PopScope();
			
			// If the current node is null, then we're at the root, and a stream end
			// was just sent, because we've seen all the root elements
			if(this.current == null) {
				this.RaiseStreamEnd();
				return;
			}

			// Set the current node to the parent node in the current hierarchy
			XmppXElement parent = this.current.Parent as XmppXElement;

			// If the parent is null, then this node is a complete top-level stanza
			if(parent == null)
			{
				// deliver this stanza to user
				this.RaiseStreamElement(this.current);
			}
			
			this.current = parent;			
		}
		
		internal void RaiseStreamStart(XmppXElement element)
		{
			// Runs before subscribers are notified. If it throws, the exception surfaces through
			// OnStreamError from Write.
			this.license.EnsureLicensed();
				
			if(this.OnStreamStart != null) {
				this.OnStreamStart(this, new StanzaEventArgs(element));
			}
		}
		
		internal void RaiseStreamEnd()
		{
			if(this.OnStreamEnd != null) {
				this.OnStreamEnd(this, new EventArgs());
			}
		}
		
		internal void RaiseStreamElement(XmppXElement element)
		{
			// Handler exceptions are reported through OnError rather than OnStreamError, so a
			// failing subscriber does not stop the parse or drop buffered bytes.
			try {
				if(this.OnStreamElement != null) {
					this.OnStreamElement(this, new StanzaEventArgs(element));
				}
			}
			catch(Exception ex) {
				if(this.OnError != null) {
					this.OnError(this, new ExceptionEventArgs(ex));
				}
			}
		}
		
		/// <summary>
		/// Tokenizes the raw attribute bytes separately, so character and predefined entity
		/// references in values are expanded.
		/// </summary>
		string GetAttString(byte[] buffer, int pos, int length)
		{
			if(length == 0) {
				return null;
			}
			
			string att = null;
			
			int reparse = 0;
			ParseCursor position = new ParseCursor();
			XmlToken state;
			
			byte[] cBuffer = new byte[length];
            Buffer.BlockCopy(buffer, pos, cBuffer, 0, length);
			
			ByteChunkBuffer buf = new ByteChunkBuffer();
			buf.Append(cBuffer);
			
			byte[] b = buf.ToByteArray();
			
			try
			{
				while(reparse < b.Length)
				{
					state = parser.XmlAttributeValueTok(b, reparse, b.Length, position);
					
					// First check the state
					switch(state)
					{
						case XmlToken.PI:
						case XmlToken.XML_DECL:
						case XmlToken.COMMENT:
						break;

						case XmlToken.PartialToken:
						case XmlToken.PartialChar:
						case XmlToken.ExtensibleToken:
						{
							return null;
						}

						case XmlToken.DATA_CHARS:
						case XmlToken.DATA_NEWLINE:
						case XmlToken.ATTRIBUTE_VALUE_S:
						{
							att += encoding.GetString(b, reparse, position.GetEndIndex() - reparse);
						}
						break;
	
						case XmlToken.MAGIC_ENTITY_REF:
						case XmlToken.CHAR_REF:
						{
							char[] r = { position.GetStartChar() };
							att += new String(r);
						}
						break;
	
							
						case XmlToken.CHAR_PAIR_REF:
						{
							// Char pairs are for reference desc only that don't fit in one 16-bit code unit.
							char[] c = { position.GetStartChar(), position.GetEndChar() };
							att += new String(c);
						}
						break;
						
						case XmlToken.ENTITY_REF:
						{
							throw new NotImplementedException("NExpat.Match Received: " + state);
						}
					}
					
					reparse = position.GetEndIndex();
				}
	
			}
			catch(Exception ex)
			{
				if(this.OnStreamError != null) {
					this.OnStreamError(this, new ExceptionEventArgs(ex));
				}
			}
			finally
			{
				// Don't forget to dequeue the bytes we have processed
				buf.Discard(reparse);
			}
			
			return att;		
		}
		
		/// <summary>
		/// Text outside any stanza, such as whitespace between stanzas under the root, is dropped
		/// because current is null.
		/// </summary>
		private void AddText(string text)
		{
			if(text == String.Empty) {
				return;
			}
			
			if(this.isCData)
			{
				XCData cdata = new XCData(text);
				
				if(this.current != null) {
					this.current.Add(cdata);
				}
			}
			else
			{
				if(this.current != null) {
					this.current.Add(text);
				}
			}
		}
	}
}
