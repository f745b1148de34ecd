namespace IWshRuntimeLibrary {
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    
    
    /// <summary>
    ///A publicly dispatchable interface containing shortcut methods and properties.
    ///</summary>
    [TypeIdentifierAttribute("{F935DC23-1CF0-11D0-ADB9-00C04FD58A0B}", "IWshRuntimeLibrary.IWshShortcut")]
    [GuidAttribute("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    [DefaultMemberAttribute("FullName")]
    [ComImportAttribute()]
    public interface IWshShortcut {
        
        /// <summary>
        ///Returns the path to the shortcut item.
        ///</summary>
        [DispIdAttribute(0)]
        string FullName { [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAsAttribute(UnmanagedType.BStr)]
        [DispIdAttribute(0)]
        get; }
        
        /// <summary>
        ///Gets the icon location for the shortcut.
        ///</summary>
        [DispIdAttribute(1003)]
        string IconLocation { [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAsAttribute(UnmanagedType.BStr)]
        [DispIdAttribute(1003)]
        get; [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [param: In()]
        [param: MarshalAsAttribute(UnmanagedType.BStr)]
        [DispIdAttribute(1003)]
        set; }
        
        /// <summary>
        ///Gets the programmatic identifier (progID) associated with the shortcut.
        ///</summary>
        [DispIdAttribute(1005)]
        string TargetPath { [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAsAttribute(UnmanagedType.BStr)]
        [DispIdAttribute(1005)]
        get; [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [param: In()]
        [param: MarshalAsAttribute(UnmanagedType.BStr)]
        [DispIdAttribute(1005)]
        set; }
        
        /// <summary>
        ///Gets the working directory for the shortcut.
        ///</summary>
        [DispIdAttribute(1007)]
        string WorkingDirectory { [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAsAttribute(UnmanagedType.BStr)]
        [DispIdAttribute(1007)]
        get; [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [param: In()]
        [param: MarshalAsAttribute(UnmanagedType.BStr)]
        [DispIdAttribute(1007)]
        set; }
        
        /// <summary>
        ///Saves the shortcut object to long-term storage, typically a disk file.
        ///</summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [DispIdAttribute(2001)]
        void Save();
    }
}
