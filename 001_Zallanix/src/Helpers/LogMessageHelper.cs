/*
 * Sends a log message without blocking the caller, and ignores any failure.
 */
using Zallanix.Models;
using VellaVex;
using System;

namespace Zallanix.Helpers {
    public static class LogMessageHelper {
        public static async void LogMessage(string userId, int userId_Id, string message, bool isAppLogging, bool isUserLogging) {
            try {
                // App logging covers calls with userId_Id 0, and user logging covers calls with a
                // non-zero id; userId_Id 5 logs only when isUserLogging is true.
                if ((isAppLogging && userId_Id == 0) || (isUserLogging && userId_Id != 0)) {
                    await DataAccessModel.LogMessageAsync(new LogMessageModel() { UserId = userId, UserId_Id = userId_Id, Message = message });
                }
            } catch (Exception) {
            }
        }
    }
}
