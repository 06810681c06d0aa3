using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("XmppServer")]
