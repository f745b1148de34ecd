namespace IWshRuntimeLibrary {
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    
    
    /// <summary>
    ///Windows Script Host shell object (IWshShell3); creates shortcuts.
    ///</summary>
    [TypeIdentifierAttribute("{41904400-BE18-11D3-A28B-00104BD35090}", "IWshRuntimeLibrary.WshShell")]
    [GuidAttribute("41904400-BE18-11D3-A28B-00104BD35090")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIDispatch)]
    [ComImportAttribute()]
    public interface WshShell {
        
        /// <summary>
        ///Creates a new shortcut, or opens an existing shortcut.
        ///</summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [DispIdAttribute(1002)]
        [return: MarshalAsAttribute(UnmanagedType.IDispatch)]
        object CreateShortcut([In()] [MarshalAsAttribute(UnmanagedType.BStr)] string PathLink);
    }
}
