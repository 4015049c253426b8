// Stand-in for Revit's API (RevitAPI.dll): the exceptions of Autodesk.Revit.Exceptions and the command
// attributes of Autodesk.Revit.Attributes, written from the add-in's calls. Each exception also derives from
// the .NET exception of the same meaning, so either can be caught.
using System;

namespace Autodesk.Revit.Exceptions
{
    public class InvalidOperationException : System.InvalidOperationException
    {
        public InvalidOperationException(string message) : base(message) { }
    }

    public class ModificationOutsideTransactionException : InvalidOperationException
    {
        public ModificationOutsideTransactionException(string message = "Le modèle ne peut être modifié qu'à l'intérieur d'une transaction ouverte.") : base(message) { }
    }

    public class InvalidObjectException : InvalidOperationException
    {
        public InvalidObjectException(string message = "L'objet référencé n'est pas valide : il a été supprimé.") : base(message) { }
    }

    public class ArgumentException : System.ArgumentException
    {
        public ArgumentException(string message) : base(message) { }
    }

    public class OperationCanceledException : System.OperationCanceledException
    {
        public OperationCanceledException(string message = "L'opération a été annulée par l'utilisateur.") : base(message) { }
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Automatic, Manual, ReadOnly }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; }
    }
}
