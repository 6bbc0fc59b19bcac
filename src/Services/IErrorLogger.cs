/*
 * Records a message with its exception; ErrorLogger writes both to a file.
 */
using System;

namespace Launcher.Services
{
    public interface IErrorLogger
    {
        void ErrorException(string message, Exception exception);
    }
}
