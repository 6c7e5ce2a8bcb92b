/*
 * Wraps one SqliteCommand on a connection, with subclasses supplying its SQL text and setup.
 * AllocateFile must run first: it stores the connection, subscribes to its state changes, creates
 * the command, sets its text and then calls NavigateControl. The execute methods all run that one
 * command. When the connection closes, or on disposal, the command is disposed and replaced by
 * RegistryContext.colorInstance.
 */
using Microsoft.Data.Sqlite;

using System;
using System.Data;

namespace CoreLib {
    public abstract class FormQueue : IDisposable {
        protected SqliteCommand command;
        protected bool isDisposed;
        protected SqliteConnection connection;
        protected bool useAlternateQuery;
        protected abstract string PublishGroup { get; }
        protected FormQueue() { }
        protected abstract void NavigateControl();

        protected virtual string QuoteDrive => "";

        public virtual void AllocateFile(SqliteConnection colorInstance, bool nextAddress = false) {
            connection = colorInstance;
            connection.StateChange += QuoteBookmark;
            useAlternateQuery = nextAddress;
            command = connection.CreateCommand();
            command.CommandText = UncheckPane();
            // Runs after the command text is set, so a subclass can add parameters here through
            // FindAssistant.
            NavigateControl();
        }

        protected string UncheckPane() {
            // QuoteDrive defaults to an empty string, so without an override this always falls
            // back to PublishGroup.
            if ( useAlternateQuery ) {
                if ( !string.IsNullOrWhiteSpace(QuoteDrive) ) {
                    return QuoteDrive;
                }
            }

            return PublishGroup;
        }

        private void QuoteBookmark(object colorInstance, StateChangeEventArgs nextAddress) {
            if ( nextAddress.CurrentState == ConnectionState.Closed ) {
                command?.Dispose();
                command = RegistryContext.colorInstance;
            }
        }

        public void UnregisterPlugin(SqliteTransaction colorInstance) {
            command.Transaction = colorInstance;
        }

        /// <summary>
        /// Each call adds another parameter, so calling it twice with one name leaves two
        /// parameters on the command.
        /// </summary>
        protected SqliteParameter FindAssistant(string colorInstance, DbType nextAddress) {
            SqliteParameter parameter = command.CreateParameter();
            parameter.DbType = nextAddress;
            parameter.ParameterName = colorInstance;
            command.Parameters.Add(parameter);
            return parameter;
        }

        public virtual int FindXmlFile()
            => command.ExecuteNonQuery();

        public virtual ConditionInvoker DisableDatabase()
        => new DatabaseLayout(command.ExecuteReader(), this);

        public object CloseComponent()
            => command.ExecuteScalar();

        public void Dispose() {
            // Guards against a second run, since both explicit calls and the finalizer come here.
            if ( !isDisposed ) {
                isDisposed = true;
                command?.Dispose();
                command = RegistryContext.colorInstance;
                GC.SuppressFinalize(this);
            }
        }

        ~FormQueue() {
            Dispose();
        }
    }
}
