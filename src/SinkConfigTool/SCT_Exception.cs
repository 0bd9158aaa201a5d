using System;

namespace SinkConfigTool
{
    /// <summary>
    /// This exception class needs to be derived for individual cases where
    /// Tool should stop what it is doing, but this is not a crash condition
    /// and program should continue execution
    /// </summary>
    public class SCT_Exception : Exception
    {
        public SCT_Exception(string Text)
            : base(Text)
        {
        }
    }

    /// <summary>
    /// This exception is thrown when a requested configuration item
    /// is not found.
    /// </summary>
    public class ConfigItemNotPresentException : SCT_Exception
    {
        public ConfigItemNotPresentException(string Text)
            : base(Text)
        {
        }
    }

    /// <summary>
    /// This exception is thrown if a multi-value configuration item
    /// is packed with a symbolic name which isn't defined in the device metadata
    /// </summary>
    public class UndefinedSymbolicNameException : SCT_Exception
    {
        public UndefinedSymbolicNameException(string Text)
            : base(Text)
        {
        }
    }
}
