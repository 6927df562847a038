using System;    
using System.Collections;   
using System.Collections.Generic; 
using System.Runtime.CompilerServices;  

sealed class StructValueHolder<T> : ListItemAccessor
  where T : struct { 
  private T value;
 
  public T GetTypedValue() { 
    return this.value;
  } 
 
  public void SetValue(T newValue) { 
    value = newValue;
  } 
 
  [SpecialName]
  public override Type GetElementType() { 
    return typeof (T);
  } 
 
  [SpecialName]
  public override object GetValue() { 
    return this.GetTypedValue();
  } 
 
  /// <summary>
  /// Unboxing throws InvalidCastException for another type and NullReferenceException for null.
  /// </summary>
  public override void SetValue(object newValue) { 
    SetValue((T)newValue);
  } 
 
  /// <summary>
  /// source must be a holder of the same T, otherwise the cast throws.
  /// </summary>
  public override void CopyFrom(ListItemAccessor source) { 
    SetValue(((StructValueHolder<T>)source).GetTypedValue());
  } 
 
  /// <summary>
  /// Reads list[index] into this holder. The list must implement IList&lt;T&gt;.
  /// </summary>
  public override void ReadFromList(IList list, int index) { 
    SetValue(((IList<T>)list)[index]);
  } 
 
  public override void WriteToList(IList list, int index) { 
    ((IList<T>)list)[index] = this.GetTypedValue();
  } 
} 
