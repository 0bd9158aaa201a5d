namespace ConfigItem
{
    /// <summary>
    /// Configuration item type Id enumeration.  Each value refers to a specific
    ///     configuration datatype.
    /// </summary>
    public enum eTypeId
    {
        /// <summary>
        /// Zero is reserved so that an unset type is never taken for a real one.
        /// </summary>
        Undefined = 0,      // Not valid type.
        Bool,               // 8-bit Boolean value (1 bit actual size 1 byte)
        Int16,              // signed 16-bit integer value (2 bytes).
        UInt16,             // unsigned 16-bit integer value (2 bytes).
        Int32,              // signed 32-bit integer value (4 bytes).
        UInt32,             // unsigned 32-bit integer value (4 bytes).
        AsciiString,        // variable length ASCII Encoded string.
        Enum,               // unsigned 16-bit integer enumerated value (2 bytes).
        EnumDisabler,       // unsigned 16-bit integer enumerated value that disables
                            //   other Config Items.
        Bitfield,           // unsigned 16-bit bitfield where more than one bit
                            //   can be asserted.
    };
}
