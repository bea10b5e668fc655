/*
 * Declares the managed view of ADOX COM types so C# code can call them through runtime-callable
 * wrappers. It covers enums that cross the boundary as plain ints, interfaces for keys,
 * procedures, properties, tables and views, and two creatable classes. No member here has a
 * managed body: each is an interface slot or extern method that the runtime forwards to the COM
 * object, converting arguments as VARIANT, BSTR, IDispatch or interface pointers according to the
 * MarshalAs attributes. The collection interfaces share one shape (Count, an enumerator, Refresh
 * and an indexer returning the element interface), and four of the five add Append and Delete.
 * Member order and DispIds have to match the COM side, since the runtime routes calls by them.
 */
namespace ADOX
{
  using System;
  using System.Reflection;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using System.Collections;
  
  
  /// <summary>
  /// The enum InheritTypeEnum.
  /// </summary>
  [ComVisible(true)]
  public enum InheritTypeEnum : int
  {
    /// <summary>
    /// The enum is declared over int, so each member's number is exactly what the COM side
    /// receives; renumbering a member changes behavior rather than just a name.
    /// </summary>
    adInheritNone = 0,
    adInheritObjects = 1,
    adInheritContainers = 2,
    /// <summary>
    /// Numerically this is the bitwise OR of the two values above (1 | 2 = 3), even though the enum
    /// carries no Flags attribute.
    /// </summary>
    adInheritBoth = 3,
    /// <summary>
    /// This takes the separate bit 4, so a caller can OR it with any of 0 to 3 without overlap, for
    /// example 3 | 4 = 7.
    /// </summary>
    adInheritNoPropogate = 4,
  }
  
  /// <summary>
  /// The enum KeyTypeEnum.
  /// </summary>
  [ComVisible(true)]
  public enum KeyTypeEnum : int
  {
    /// <summary>
    /// Numbering starts at 1, so default(KeyTypeEnum) is 0, which matches none of the named
    /// members.
    /// </summary>
    adKeyPrimary = 1,
    adKeyForeign = 2,
    adKeyUnique = 3,
  }
  
  /// <summary>
  /// The enum ObjectTypeEnum.
  /// </summary>
  [ComVisible(true)]
  public enum ObjectTypeEnum : int
  {
    /// <summary>
    /// This is the only negative member in the file; it still passes through unchanged as the int
    /// -1.
    /// </summary>
    adPermObjProviderSpecific = -1,
    adPermObjTable = 1,
    adPermObjColumn = 2,
    adPermObjDatabase = 3,
    adPermObjProcedure = 4,
    adPermObjView = 5,
  }
  
  /// <summary>
  /// The enum RuleEnum.
  /// </summary>
  [ComVisible(true)]
  public enum RuleEnum : int
  {
    /// <summary>
    /// adRINone is 0, so an uninitialized RuleEnum field already equals it.
    /// </summary>
    adRINone = 0,
    adRICascade = 1,
    adRISetNull = 2,
    adRISetDefault = 3,
  }
  
  /// <summary>
  /// The enum SortOrderEnum.
  /// </summary>
  [ComVisible(true)]
  public enum SortOrderEnum : int
  {
    /// <summary>
    /// As with KeyTypeEnum there is no 0 member, so default(SortOrderEnum) matches neither named
    /// value.
    /// </summary>
    adSortAscending = 1,
    adSortDescending = 2,
  }
  
  /// <summary>
  /// interface Keys.
  /// </summary>
  [ComImport()]
  [Guid("00000623-0000-0010-8000-00AA006D2EA4")]
  [TypeLibType(((System.Int16)(4288)))]
  [ComVisible(true)]
  public interface Keys : _Collection
  {
    /// <summary>
    /// Count, GetEnumerator and Refresh are declared again on each collection interface. With no
    /// InterfaceType attribute the runtime treats the interface as dual and builds its slots from
    /// this interface's own members in declaration order. Removing or reordering them would send
    /// later calls to the wrong slot.
    /// </summary>
    [DispId(1610743808)]
    int Count
    {
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.I4)]
      [DispId(1610743808)]
      get;
    }
    
    /// <summary>
    /// The custom marshaler wraps the COM enumerator in a managed IEnumerator, which is what lets
    /// foreach walk the collection. The new modifier keeps this declaration separate from the
    /// inherited one so that it gets its own slot here.
    /// </summary>
    [TypeLibFunc(((System.Int16)(1)))]
    [DispId(-4)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler" +
        ", CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d" +
        "50a3a")]
    new System.Collections.IEnumerator GetEnumerator();
    
    /// <summary>
    /// Refresh has no return value or arguments. Any change it makes is visible only through later
    /// Count, indexer or enumeration calls.
    /// </summary>
    [DispId(1610743810)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void Refresh();
    
    /// <summary>
    /// The key is marshaled as a VARIANT, so a string, an integer or any other VARIANT-compatible
    /// value reaches the COM side. Which kinds it accepts, and what happens when no element
    /// matches, is decided there. DispId 0 makes this the default member for late-bound callers.
    /// </summary>
    [DispId(0)]
    Key this[[MarshalAs(UnmanagedType.Struct)] [In()] object Item]
    {
      [DispId(0)]
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.Interface)]
      get;
    }
    
    /// <summary>
    /// Item and Column travel as VARIANTs. Type defaults to adKeyPrimary, and the two related names
    /// default to empty strings. Column has no default value, so omitting it from C# passes
    /// Missing.Value, which COM sees as an absent argument rather than null.
    /// </summary>
    [DispId(1610809345)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void Append([MarshalAs(UnmanagedType.Struct)] [In()] object Item, [Optional()] [In()] [DefaultParameterValue(KeyTypeEnum.adKeyPrimary)] KeyTypeEnum Type, [MarshalAs(UnmanagedType.Struct)] [Optional()] [In()] object Column, [MarshalAs(UnmanagedType.BStr)] [Optional()] [In()] [DefaultParameterValue("")] string RelatedTable, [MarshalAs(UnmanagedType.BStr)] [In()] [Optional()] [DefaultParameterValue("")] string RelatedColumn);
    
    /// <summary>
    /// Delete takes the same VARIANT-style identifier as the indexer.
    /// </summary>
    [DispId(1610809346)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void Delete([MarshalAs(UnmanagedType.Struct)] [In()] object Item);
  }
  
  /// <summary>
  /// interface Procedure.
  /// </summary>
  [DefaultMember("Command")]
  [ComImport()]
  [Guid("00000625-0000-0010-8000-00AA006D2EA4")]
  [TypeLibType(((System.Int16)(4288)))]
  [ComVisible(true)]
  public interface Procedure
  {
    /// <summary>
    /// Command is dispatch member 0 and the DefaultMember. It is reached three ways: the getter,
    /// the setter, and let_Command below.
    /// </summary>
    [DispId(0)]
    object Command
    {
      [DispId(0)]
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.Struct)]
      get;
      // The setter marshals its value as an IDispatch pointer, so it only accepts an object that
      // exposes IDispatch.
      [DispId(0)]
      [MethodImpl(MethodImplOptions.InternalCall)]
      [param: MarshalAs(UnmanagedType.IDispatch)]
      [param: In()]
      set;
    }
    
    /// <summary>
    /// let_Command targets the same DispId 0 as the Command setter but passes the value as a
    /// VARIANT. This gives assignments of values that are not IDispatch objects a route to the COM
    /// side.
    /// </summary>
    [DispId(0)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void let_Command([MarshalAs(UnmanagedType.Struct)] [In()] object pVar);
    
    [DispId(1)]
    string Name
    {
      [DispId(1)]
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.BStr)]
      get;
    }
    
    /// <summary>
    /// DateCreated and DateModified come back as object because they are marshaled as VARIANT.
    /// Callers should check the runtime type before casting.
    /// </summary>
    [DispId(2)]
    object DateCreated
    {
      [DispId(2)]
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.Struct)]
      get;
    }
    
    [DispId(3)]
    object DateModified
    {
      [DispId(3)]
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.Struct)]
      get;
    }
  }
  
  /// <summary>
  /// interface Procedures.
  /// </summary>
  [ComImport()]
  [Guid("00000626-0000-0010-8000-00AA006D2EA4")]
  [TypeLibType(((System.Int16)(4288)))]
  [ComVisible(true)]
  public interface Procedures : _Collection
  {
    [DispId(1610743808)]
    int Count
    {
      [DispId(1610743808)]
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.I4)]
      get;
    }
    
    [DispId(-4)]
    [TypeLibFunc(((System.Int16)(1)))]
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler" +
        ", CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d" +
        "50a3a")]
    new System.Collections.IEnumerator GetEnumerator();
    
    [DispId(1610743810)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void Refresh();
    
    [DispId(0)]
    Procedure this[[MarshalAs(UnmanagedType.Struct)] [In()] object Item]
    {
      [DispId(0)]
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.Interface)]
      get;
    }
    
    /// <summary>
    /// Name goes across as a BSTR, and Command must expose IDispatch because it is marshaled as
    /// that interface.
    /// </summary>
    [DispId(1610809345)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void Append([MarshalAs(UnmanagedType.BStr)] [In()] string Name, [MarshalAs(UnmanagedType.IDispatch)] [In()] object Command);
    
    [DispId(1610809346)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void Delete([MarshalAs(UnmanagedType.Struct)] [In()] object Item);
  }
  
  /// <summary>
  /// interface Properties.
  /// </summary>
  [ComImport()]
  [Guid("00000504-0000-0010-8000-00AA006D2EA4")]
  [TypeLibType(((System.Int16)(4288)))]
  [ComVisible(true)]
  public interface Properties : _Collection
  {
    /// <summary>
    /// Properties has only lookup, enumeration, Count and Refresh: no Append or Delete. Its
    /// membership cannot be changed through this interface.
    /// </summary>
    [DispId(1610743808)]
    int Count
    {
      [DispId(1610743808)]
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.I4)]
      get;
    }
    
    [TypeLibFunc(((System.Int16)(1)))]
    [DispId(-4)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler" +
        ", CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d" +
        "50a3a")]
    new System.Collections.IEnumerator GetEnumerator();
    
    [DispId(1610743810)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void Refresh();
    
    /// <summary>
    /// The indexer returns the Property interface. Reads and writes on its Value then go straight
    /// to the COM object.
    /// </summary>
    [DispId(0)]
    Property this[[MarshalAs(UnmanagedType.Struct)] [In()] object Item]
    {
      [DispId(0)]
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.Interface)]
      get;
    }
  }
  
  /// <summary>
  /// interface Property.
  /// </summary>
  [DefaultMember("Value")]
  [ComImport()]
  [Guid("00000503-0000-0010-8000-00AA006D2EA4")]
  [TypeLibType(((System.Int16)(4288)))]
  [ComVisible(true)]
  public interface Property
  {
    /// <summary>
    /// Value is dispatch member 0 and the DefaultMember. Unlike Command on Procedure and View, both
    /// its getter and setter use VARIANT marshaling.
    /// </summary>
    [DispId(0)]
    object Value
    {
      [DispId(0)]
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.Struct)]
      get;
      // Any VARIANT-compatible value can be assigned. Whether the COM side accepts it is decided
      // there.
      [DispId(0)]
      [MethodImpl(MethodImplOptions.InternalCall)]
      [param: MarshalAs(UnmanagedType.Struct)]
      [param: In()]
      set;
    }
    
    [DispId(1)]
    string Name
    {
      [DispId(1)]
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.BStr)]
      get;
    }
    
    /// <summary>
    /// There is no MarshalAs here: the enum is returned as its underlying integer and cast to
    /// DataTypeEnum.
    /// </summary>
    [DispId(2)]
    DataTypeEnum Type
    {
      [DispId(2)]
      [MethodImpl(MethodImplOptions.InternalCall)]
      get;
    }
    
    /// <summary>
    /// Attributes is a plain I4 on both get and set, so the int is passed through unchanged.
    /// </summary>
    [DispId(3)]
    int Attributes
    {
      [DispId(3)]
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.I4)]
      get;
      [DispId(3)]
      [MethodImpl(MethodImplOptions.InternalCall)]
      [param: MarshalAs(UnmanagedType.I4)]
      [param: In()]
      set;
    }
  }
  
  /// <summary>
  /// interface Tables.
  /// </summary>
  [ComImport()]
  [Guid("00000611-0000-0010-8000-00AA006D2EA4")]
  [TypeLibType(((System.Int16)(4288)))]
  [ComVisible(true)]
  public interface Tables : _Collection
  {
    [DispId(1610743808)]
    int Count
    {
      [DispId(1610743808)]
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.I4)]
      get;
    }
    
    [TypeLibFunc(((System.Int16)(1)))]
    [DispId(-4)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler" +
        ", CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d" +
        "50a3a")]
    new System.Collections.IEnumerator GetEnumerator();
    
    [DispId(1610743810)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void Refresh();
    
    [DispId(0)]
    Table this[[MarshalAs(UnmanagedType.Struct)] [In()] object Item]
    {
      [DispId(0)]
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.Interface)]
      get;
    }
    
    /// <summary>
    /// Tables.Append takes one VARIANT argument, unlike Procedures and Views, which take a BSTR
    /// name plus an IDispatch command.
    /// </summary>
    [DispId(1610809345)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void Append([MarshalAs(UnmanagedType.Struct)] [In()] object Item);
    
    [DispId(1610809346)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void Delete([MarshalAs(UnmanagedType.Struct)] [In()] object Item);
  }
  
  /// <summary>
  /// interface View.
  /// </summary>
  [DefaultMember("Command")]
  [ComImport()]
  [Guid("00000613-0000-0010-8000-00AA006D2EA4")]
  [TypeLibType(((System.Int16)(4288)))]
  [ComVisible(true)]
  public interface View
  {
    /// <summary>
    /// View repeats Procedure's member layout and DispIds. Command again has an IDispatch setter
    /// plus a VARIANT let_Command on the same dispatch member.
    /// </summary>
    [DispId(0)]
    object Command
    {
      [DispId(0)]
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.Struct)]
      get;
      [DispId(0)]
      [MethodImpl(MethodImplOptions.InternalCall)]
      [param: MarshalAs(UnmanagedType.IDispatch)]
      [param: In()]
      set;
    }
    
    /// <summary>
    /// This is the VARIANT route to dispatch member 0, used when the value being assigned is not an
    /// IDispatch object.
    /// </summary>
    [DispId(0)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void let_Command([MarshalAs(UnmanagedType.Struct)] [In()] object pVal);
    
    [DispId(1)]
    string Name
    {
      [DispId(1)]
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.BStr)]
      get;
    }
    
    /// <summary>
    /// As on Procedure, the VARIANT return arrives as object, and its runtime type must be checked
    /// before casting.
    /// </summary>
    [DispId(2)]
    object DateCreated
    {
      [DispId(2)]
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.Struct)]
      get;
    }
    
    [DispId(3)]
    object DateModified
    {
      [DispId(3)]
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.Struct)]
      get;
    }
  }
  
  /// <summary>
  /// interface Views.
  /// </summary>
  [ComImport()]
  [Guid("00000614-0000-0010-8000-00AA006D2EA4")]
  [TypeLibType(((System.Int16)(4288)))]
  [ComVisible(true)]
  public interface Views : _Collection
  {
    [DispId(1610743808)]
    int Count
    {
      [DispId(1610743808)]
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.I4)]
      get;
    }
    
    [DispId(-4)]
    [TypeLibFunc(((System.Int16)(1)))]
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler" +
        ", CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d" +
        "50a3a")]
    new System.Collections.IEnumerator GetEnumerator();
    
    [DispId(1610743810)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void Refresh();
    
    [DispId(0)]
    View this[[MarshalAs(UnmanagedType.Struct)] [In()] object Item]
    {
      [DispId(0)]
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.Interface)]
      get;
    }
    
    /// <summary>
    /// Append requires a name string and an IDispatch command object. Neither argument is optional.
    /// </summary>
    [DispId(1610809345)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void Append([MarshalAs(UnmanagedType.BStr)] [In()] string Name, [MarshalAs(UnmanagedType.IDispatch)] [In()] object Command);
    
    [DispId(1610809346)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void Delete([MarshalAs(UnmanagedType.Struct)] [In()] object Item);
  }
  
  /// <summary>
  /// CoClass TableClass.
  /// </summary>
  [ComImport()]
  [DefaultMember("Columns")]
  [ClassInterface(ClassInterfaceType.None)]
  [Guid("00000609-0000-0010-8000-00AA006D2EA4")]
  [TypeLibType(((System.Int16)(2)))]
  [ComVisible(true)]
  public class TableClass : _Table, Table
  {
    /// <summary>
    /// TableClass is a ComImport class with a Guid, so new TableClass() asks COM to create the
    /// object with that class ID. With ClassInterfaceType.None, callers work through the _Table and
    /// Table interfaces. This extern method has no managed body and is forwarded to the COM object.
    /// </summary>
    [DispId(8)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    public extern virtual void let_ParentCatalog([MarshalAs(UnmanagedType.Interface)] [In()] Catalog ppvObject);
  }
  
  /// <summary>
  /// CoClass UserClass.
  /// </summary>
  [ComImport()]
  [DefaultMember("Name")]
  [ClassInterface(ClassInterfaceType.None)]
  [Guid("00000618-0000-0010-8000-00AA006D2EA4")]
  [TypeLibType(((System.Int16)(2)))]
  [ComVisible(true)]
  public class UserClass : _User, User
  {
    /// <summary>
    /// GetPermissions passes Name as a VARIANT and ObjectType as a plain int. ObjectTypeId is
    /// optional with no default, so omitting it passes Missing.Value.
    /// </summary>
    [DispId(2)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    public extern virtual RightsEnum GetPermissions([MarshalAs(UnmanagedType.Struct)] [In()] object Name, [In()] ObjectTypeEnum ObjectType, [MarshalAs(UnmanagedType.Struct)] [Optional()] [In()] object ObjectTypeId);
    
    /// <summary>
    /// Inherit defaults to adInheritNone (0). A caller who wants inheritance must pass a value such
    /// as adInheritBoth (3) explicitly. ObjectTypeId, like in GetPermissions, becomes Missing.Value
    /// when omitted.
    /// </summary>
    [DispId(3)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    public extern virtual void SetPermissions([MarshalAs(UnmanagedType.Struct)] [In()] object Name, [In()] ObjectTypeEnum ObjectType, [In()] ActionEnum Action, [In()] RightsEnum Rights, [Optional()] [In()] [DefaultParameterValue(InheritTypeEnum.adInheritNone)] InheritTypeEnum Inherit, [MarshalAs(UnmanagedType.Struct)] [Optional()] [In()] object ObjectTypeId);
    
    /// <summary>
    /// Both passwords are marshaled as BSTRs. A null string crosses as a null BSTR, and how the COM
    /// side treats that is decided there.
    /// </summary>
    [DispId(4)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    public extern virtual void ChangePassword([MarshalAs(UnmanagedType.BStr)] [In()] string OldPassword, [MarshalAs(UnmanagedType.BStr)] [In()] string NewPassword);
    
    /// <summary>
    /// The DispId here is 7, while TableClass uses 8 for its let_ParentCatalog. Each class must
    /// keep its own number for the call to reach the matching COM member.
    /// </summary>
    [DispId(7)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    public extern virtual void let_ParentCatalog([MarshalAs(UnmanagedType.Interface)] [In()] Catalog ppvObject);
  }
}
