// Plain stand-in of Office for running the add-in without its host: part of Microsoft.Office.Core and
// Microsoft.Office.Interop.Outlook (see OfficeCore.cs and Outlook/*.cs for the rest).
//
// Why this file exists. The two first-commit files linked into this assembly
// (TelroVo.Core.KleosOutlookAddIn/src/Microsoft/Office/Core/Microsoft.Office.Core.cs and
// TelroVo.Core.KleosOutlookAddIn/src/Microsoft/Office/Interop/Outlook/Microsoft.Office.Interop.Outlook.cs) mark every type with
// [TypeIdentifier]. With System.Runtime.InteropServices.TypeIdentifierAttribute, the C# compiler treats such
// types as NoPIA "local types" of the assembly that declares them and hides them from every assembly that
// references it (the add-in then gets CS0246 "type not found" for AddressEntry, IRibbonExtensibility, IRibbonUI,
// ApplicationEvents_11_ItemSendEventHandler ...). Those files may not be edited, so this file declares an
// attribute of the same simple name inside the two namespaces they declare: C# looks names up in the enclosing
// namespace before the file's using directives, so their [TypeIdentifier] binds to this inert attribute and
// the types become plain public .NET types. If the [TypeIdentifier] lines are ever removed from those files,
// this file can be deleted.
using System;

namespace Microsoft.Office.Core
{
    /// <summary>Inert attribute that [TypeIdentifier] in the linked Microsoft.Office.Core.cs binds to.</summary>
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    internal sealed class TypeIdentifierAttribute : Attribute
    {
        public TypeIdentifierAttribute() { }
        public TypeIdentifierAttribute(string scope, string identifier) { }
    }
}

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>Inert attribute that [TypeIdentifier] in the linked Microsoft.Office.Interop.Outlook.cs binds to.</summary>
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    internal sealed class TypeIdentifierAttribute : Attribute
    {
        public TypeIdentifierAttribute() { }
        public TypeIdentifierAttribute(string scope, string identifier) { }
    }
}
