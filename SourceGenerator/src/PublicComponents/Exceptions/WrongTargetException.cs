/*
 * Exception for an unusable device target, thrown by SetCurrentDeviceTargetInternal on null. The
 * inner-exception constructor keeps an underlying cause attached.
 */
using System;
using SourceGenerator.Properties;

namespace SourceGenerator.PublicComponents.Exceptions
{
    public class WrongTargetException : Exception
    {

        public WrongTargetException() : base() { }

        public WrongTargetException(string message) : base(message) { }

        public WrongTargetException(string message, Exception inner) : base(message, inner) { }

    }
}
