/*
 * Process-wide logging facade over one log4net logger, reached through
 * SingletonBase<Logger>.Instance, which is able to call the private constructor.
 */
using System;
using System.Windows;
using log4net;

namespace MiviVan {
    public sealed class Logger : SingletonBase<Logger> {
        private readonly ILog _logger;
        private Logger() {
            _logger = LogManager.GetLogger( typeof( Logger ) );
        }

        public void LogInfo(string message, params object[] args) {
            if ( _logger.IsInfoEnabled ) { _logger.InfoFormat( message, args ); }
        }

        public void LogError( string message, params object[] args ) {
            if ( _logger.IsErrorEnabled ) { _logger.ErrorFormat( message, args ); }
        }

        public void LogError(Exception ex, string message, params object[] args) {
            if ( _logger.IsErrorEnabled ) {
                // The message is formatted only when arguments are given, so a message containing
                // braces but no arguments is logged as is instead of making string.Format throw.
                _logger.Error( args == null || args.Length == 0 ? message : string.Format( message, args ), ex );
            }

        }

        public void LogError( Exception ex, string message ) {
            LogError( ex, message, null );
        }

        /// <summary>
        /// For a BaseException the logged text starts with TargetMethodName; any other exception
        /// logs just its Message.
        /// </summary>
        public void LogError(Exception ex) {
            var be = ex as BaseException;
            LogError( ex, be != null ? string.Format("{0} : {1})", be.TargetMethodName, be.Message) : ex.Message );
        }
    } // class Logger
} // namespace MiviVan
