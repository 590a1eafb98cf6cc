// Stand-in for Revit's API (Autodesk.Revit.DB), written from the add-in's callers: transactions that
// undo their changes on roll-back, with the failure-handling options kept and the failures
// preprocessor called at commit.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum TransactionStatus
    {
        Uninitialized,
        Started,
        RolledBack,
        Committed,
    }

    public class Transaction : IDisposable
    {
        private readonly Document _document;
        private FailureHandlingOptions _options = new();
        private (SortedDictionary<long, Element>, long, List<BindingMap.Entry>) _snapshot;
        private TransactionStatus _status = TransactionStatus.Uninitialized;

        public Transaction(Document document, string name)
        {
            // The name argument is dropped in this stub, while Revit keeps it as the transaction's
            // name, the one its undo list shows.
            _document = document ?? throw new Autodesk.Revit.Exceptions.ArgumentNullException("document");
        }

        public TransactionStatus Start()
        {
            if (_status != TransactionStatus.Uninitialized || _document.OpenTransaction != null)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction cannot be started: another one is open or it has already been started.");
            _snapshot = _document.Snapshot();
            _document.OpenTransaction = this;
            _document.PendingFailures.Clear();
            return _status = TransactionStatus.Started;
        }

        /// <summary>
        /// Hands the failures the document collected to the preprocessor, if one is set. Errors that
        /// remain, or a preprocessor asking for it, roll the transaction back.
        /// </summary>
        public TransactionStatus Commit()
        {
            EnsureStarted();
            var accessor = new FailuresAccessor(_document.PendingFailures);
            var result = _options.GetFailuresPreprocessor()?.PreprocessFailures(accessor) ?? FailureProcessingResult.Continue;
            bool errorsLeft = accessor.GetFailureMessages().Any(f => f.GetSeverity() != FailureSeverity.Warning);
            if (result == FailureProcessingResult.ProceedWithRollBack || errorsLeft)
                return RollBack();
            _document.PendingFailures.Clear();
            _document.OpenTransaction = null;
            return _status = TransactionStatus.Committed;
        }

        public TransactionStatus RollBack()
        {
            EnsureStarted();
            _document.Restore(_snapshot);
            _document.PendingFailures.Clear();
            _document.OpenTransaction = null;
            return _status = TransactionStatus.RolledBack;
        }

        public FailureHandlingOptions GetFailureHandlingOptions() => _options.Copy();

        public void SetFailureHandlingOptions(FailureHandlingOptions options) =>
            _options = options?.Copy() ?? throw new Autodesk.Revit.Exceptions.ArgumentNullException("options");

        /// <summary>A transaction left open is rolled back.</summary>
        public void Dispose()
        {
            if (_status == TransactionStatus.Started) RollBack();
        }

        private void EnsureStarted()
        {
            if (_status != TransactionStatus.Started)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has not been started.");
        }
    }

    public class FailureHandlingOptions : IDisposable
    {
        private IFailuresPreprocessor _preprocessor;

        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor preprocessor) { _preprocessor = preprocessor; return this; }
        public IFailuresPreprocessor GetFailuresPreprocessor() => _preprocessor;
        /// <summary>
        /// Both setters ignore their argument in this stub; in Revit they decide whether failures
        /// are cleared after a roll-back and whether warnings wait until the outermost transaction
        /// ends.
        /// </summary>
        public FailureHandlingOptions SetClearAfterRollback(bool clearAfterRollback) => this;
        public FailureHandlingOptions SetDelayedMiniWarnings(bool delayedMiniWarnings) => this;

        internal FailureHandlingOptions Copy() => (FailureHandlingOptions)MemberwiseClone();

        public void Dispose() { }
    }

    public interface IFailuresPreprocessor
    {
        FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
    }

    /// <summary>
    /// Revit's FailureProcessingResult also has ProceedWithCommit and WaitForUserInput; this stub
    /// offers only these two.
    /// </summary>
    public enum FailureProcessingResult
    {
        Continue,
        ProceedWithRollBack,
    }

    public enum FailureSeverity
    {
        /// <summary>
        /// Revit also has a DocumentCorruption severity, which this stub lacks.
        /// </summary>
        None,
        Warning,
        Error,
    }

    public class FailuresAccessor : IDisposable
    {
        private readonly List<FailureMessageAccessor> _messages;

        public FailuresAccessor(IList<FailureMessageAccessor> messages) { _messages = messages as List<FailureMessageAccessor> ?? messages.ToList(); }

        public IList<FailureMessageAccessor> GetFailureMessages() => _messages.ToList();

        public void DeleteWarning(FailureMessageAccessor failure)
        {
            if (failure == null || failure.GetSeverity() != FailureSeverity.Warning)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The failure is not a warning.");
            _messages.Remove(failure);
        }

        public void Dispose() { }
    }

    public class FailureMessageAccessor : IDisposable
    {
        private readonly FailureDefinitionId _id;
        private readonly FailureSeverity _severity;

        public FailureMessageAccessor(FailureDefinitionId id, FailureSeverity severity)
        {
            _id = id;
            _severity = severity;
        }

        public FailureDefinitionId GetFailureDefinitionId() => _id;
        public FailureSeverity GetSeverity() => _severity;

        public void Dispose() { }
    }

    public class FailureDefinitionId
    {
        public FailureDefinitionId(Guid guid) { Guid = guid; }

        public Guid Guid { get; }

        public override bool Equals(object obj) => obj is FailureDefinitionId other && other.Guid == Guid;
        public override int GetHashCode() => Guid.GetHashCode();
        public static bool operator ==(FailureDefinitionId a, FailureDefinitionId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(FailureDefinitionId a, FailureDefinitionId b) => !(a == b);
    }

    public static class BuiltInFailures
    {
        public static class RoomFailures
        {
            public static FailureDefinitionId RoomNotEnclosed { get; } = new(new Guid("6f1c2a40-1d3e-4d8a-9a51-0b7e5c0a0001"));
        }

        public static class OverlapFailures
        {
            public static FailureDefinitionId RoomSeparationLinesOverlap { get; } = new(new Guid("6f1c2a40-1d3e-4d8a-9a51-0b7e5c0a0002"));
        }
    }
}
