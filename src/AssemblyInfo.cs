using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("XmppServer")]
[assembly: InternalsVisibleTo("Matrix.Tests")]
[assembly: Matrix.Attributes.AssemblyDate("20261214")]
