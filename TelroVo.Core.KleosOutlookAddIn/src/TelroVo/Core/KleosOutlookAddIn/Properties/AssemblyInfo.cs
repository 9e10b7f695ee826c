using System.Runtime.CompilerServices;

// The tests start the add-in as its host does and read its settings and window wrappers.
[assembly: InternalsVisibleTo("TelroVo.Kleos.Outlook.Tests")]
