/*
 * Declares .NET views of part of the ADOX COM type library, so managed code can call it through
 * IDispatch. Each object comes in layers. An underscore interface carries the DispIds and
 * marshaling. A second interface with the same GUID and a CoClass attribute lets `new Catalog()`
 * create the coclass. CatalogClass repeats the members as extern, and the runtime forwards them to
 * the COM object. The enums supply the integer values that these COM methods take and return.
 */
namespace ADOX
{
  using System;
  using System.Reflection;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using System.Collections;
  
  
  /// <summary>
  /// The enum ActionEnum.
  /// </summary>
  [ComVisible(true)]
  public enum ActionEnum : int
  {
    /// <summary>
    /// These values are passed to COM as plain ints, so they must stay equal to the library's own
    /// constants.
    /// </summary>
    adAccessGrant = 1,
    adAccessSet = 2,
    adAccessDeny = 3,
    adAccessRevoke = 4,
  }
  
  /// <summary>
  /// The enum DataTypeEnum.
  /// </summary>
  [ComVisible(true)]
  public enum DataTypeEnum : int
  {
    /// <summary>
    /// These are the column type codes the library uses. The gaps in the numbering are part of
    /// those codes, not missing entries.
    /// </summary>
    adEmpty = 0,
    adInteger = 3,
    adDouble = 5,
    adDate = 7,
    adBoolean = 11,
    adVarWChar = 202,
    adLongVarWChar = 203,
  }
  
  /// <summary>
  /// The enum RightsEnum.
  /// </summary>
  [ComVisible(true)]
  public enum RightsEnum : int
  {
    adRightNone = 0,
    /// <summary>
    /// Each right is one bit (adRightFull is 0x10000000, adRightUpdate is 0x40000000). Rights can
    /// therefore be combined with | for SetPermissions and tested with &amp; on the result of
    /// GetPermissions.
    /// </summary>
    adRightFull = 268435456,
    adRightUpdate = 1073741824,
    /// <summary>
    /// This bit is 0x80000000, the sign bit of an int. In an int-backed enum it can only be written
    /// as this negative value.
    /// </summary>
    adRightRead = -2147483648,
  }
  
  /// <summary>
  /// interface _Collection.
  /// </summary>
  [ComImport()]
  [Guid("00000512-0000-0010-8000-00AA006D2EA4")]
  [TypeLibType(((System.Int16)(4288)))]
  [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
  [ComVisible(true)]
  public interface _Collection : IEnumerable
  {
    /// <summary>
    /// Calls go through IDispatch by DispId, so the number must match the type library, while the
    /// member name does not matter at run time. Because the interface extends IEnumerable, foreach
    /// over a collection works through the COM object's enumerator.
    /// </summary>
    [DispId(1610743808)]
    int Count
    {
      [DispId(1610743808)]
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.I4)]
      get;
    }
    
    /// <summary>
    /// Reloads the collection from the provider, so Count reflects changes made to the catalog.
    /// </summary>
    [DispId(1610743810)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void Refresh();
  }
  
  /// <summary>
  /// interface Key.
  /// </summary>
  [ComImport()]
  [Guid("00000622-0000-0010-8000-00AA006D2EA4")]
  [TypeLibType(((System.Int16)(4288)))]
  [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
  [ComVisible(true)]
  public interface Key
  {
  }
  
  /// <summary>
  /// interface _Catalog.
  /// </summary>
  [ComImport()]
  [Guid("00000603-0000-0010-8000-00AA006D2EA4")]
  [TypeLibType(((System.Int16)(4288)))]
  [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
  [ComVisible(true)]
  public interface _Catalog
  {
    /// <summary>
    /// Only a getter is declared here, so the connection can be read through this interface but not
    /// assigned; Create yields one.
    /// </summary>
    [DispId(1)]
    object ActiveConnection
    {
      [DispId(1)]
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.Struct)]
      get;
    }
    
    /// <summary>
    /// Creates a new database from the connection string and returns the open connection.
    /// UnmanagedType.Struct marshals that VARIANT to object.
    /// </summary>
    [DispId(6)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.Struct)]
    object Create([MarshalAs(UnmanagedType.BStr)] [In()] string ConnectString);
  }
  
  /// <summary>
  /// interface Catalog.
  /// </summary>
  [ComImport()]
  [Guid("00000603-0000-0010-8000-00AA006D2EA4")]
  [CoClass(typeof(CatalogClass))]
  [ComVisible(true)]
  public interface Catalog : _Catalog
  {
  }
  
  /// <summary>
  /// interface _Table.
  /// </summary>
  [ComImport()]
  [Guid("00000610-0000-0010-8000-00AA006D2EA4")]
  [TypeLibType(((System.Int16)(4288)))]
  [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
  [ComVisible(true)]
  public interface _Table
  {
    /// <summary>
    /// This is the by-value put of the ParentCatalog property, exposed as a method. It takes the
    /// Catalog interface rather than CatalogClass.
    /// </summary>
    [DispId(8)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void let_ParentCatalog([MarshalAs(UnmanagedType.Interface)] [In()] Catalog ppvObject);
  }
  
  /// <summary>
  /// interface Table.
  /// </summary>
  [ComImport()]
  [Guid("00000610-0000-0010-8000-00AA006D2EA4")]
  [CoClass(typeof(TableClass))]
  [ComVisible(true)]
  public interface Table : _Table
  {
  }
  
  /// <summary>
  /// interface _User.
  /// </summary>
  [ComImport()]
  [Guid("00000619-0000-0010-8000-00AA006D2EA4")]
  [TypeLibType(((System.Int16)(4288)))]
  [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
  [ComVisible(true)]
  public interface _User
  {
    [DispId(2)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    RightsEnum GetPermissions([MarshalAs(UnmanagedType.Struct)] [In()] object Name, [In()] ObjectTypeEnum ObjectType, [MarshalAs(UnmanagedType.Struct)] [Optional()] [In()] object ObjectTypeId);
    
    /// <summary>
    /// Inherit falls back to adInheritNone when it is omitted. Action decides whether Rights are
    /// granted, set, denied or revoked.
    /// </summary>
    [DispId(3)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void SetPermissions([MarshalAs(UnmanagedType.Struct)] [In()] object Name, [In()] ObjectTypeEnum ObjectType, [In()] ActionEnum Action, [In()] RightsEnum Rights, [Optional()] [In()] [DefaultParameterValue(InheritTypeEnum.adInheritNone)] InheritTypeEnum Inherit, [MarshalAs(UnmanagedType.Struct)] [Optional()] [In()] object ObjectTypeId);
    
    [DispId(4)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void ChangePassword([MarshalAs(UnmanagedType.BStr)] [In()] string OldPassword, [MarshalAs(UnmanagedType.BStr)] [In()] string NewPassword);
    
    [DispId(7)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void let_ParentCatalog([MarshalAs(UnmanagedType.Interface)] [In()] Catalog ppvObject);
  }
  
  /// <summary>
  /// interface User.
  /// </summary>
  [ComImport()]
  [Guid("00000619-0000-0010-8000-00AA006D2EA4")]
  [CoClass(typeof(UserClass))]
  [ComVisible(true)]
  public interface User : _User
  {
  }
  
  /// <summary>
  /// CoClass CatalogClass.
  /// </summary>
  [ComImport()]
  [ClassInterface(ClassInterfaceType.None)]
  [Guid("00000602-0000-0010-8000-00AA006D2EA4")]
  [TypeLibType(((System.Int16)(2)))]
  [ComVisible(true)]
  public class CatalogClass : _Catalog, Catalog
  {
    /// <summary>
    /// The extern members have no body. Because the class is ComImport, the runtime routes each
    /// call to the COM object by its DispId, so these declarations must match _Catalog's.
    /// </summary>
    [DispId(1)]
    public extern virtual object ActiveConnection
    {
      [DispId(1)]
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.Struct)]
      get;
    }
    
    [DispId(6)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.Struct)]
    public extern virtual object Create([MarshalAs(UnmanagedType.BStr)] [In()] string ConnectString);
  }
}
