using System;    

sealed class AliasAttribute : Attribute { 
  protected string[] values = new string[1] { default(string) };
 
  public AliasAttribute(string value) { 
    this.values[0] = value;
  } 
 
  /// <summary>
  /// The passed array itself is stored and returned, so later changes to it show through GetValues.
  /// </summary>
  public AliasAttribute(params string[] values) { 
    this.values = values;
  } 
 
  public string[] GetValues() { 
    return this.values;
  } 
} 
