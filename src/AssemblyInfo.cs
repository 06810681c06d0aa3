using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("XmppServer")]
[assembly: InternalsVisibleTo("Matrix.Tests")]
