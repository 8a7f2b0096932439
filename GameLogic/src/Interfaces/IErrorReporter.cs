/*
 * Contract for reporting caught exceptions and for stopping the reporter.
 */
using System;

namespace GameLogic.Interfaces
{
    public interface IErrorReporter
    {
        void ReportError(Exception e);
        void Stop();
    }
}
