/*
 * Builds and caches, per element type, a delegate creating a StructValueHolder of that type as a
 * ListItemAccessor.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Reflection.Emit;

abstract class ListItemAccessor
{
	public abstract System.Type GetElementType();

	public abstract object GetValue();

	public abstract void SetValue( object value );

	public abstract void CopyFrom( ListItemAccessor source );

	public abstract void ReadFromList( System.Collections.IList list, int index );

	public abstract void WriteToList( System.Collections.IList list, int index );


	private static ConcurrentDictionary<Type, Func<ListItemAccessor>> factories = new System.Collections.Concurrent.ConcurrentDictionary<System.Type, System.Func<ListItemAccessor>>();
	/// <summary>
	/// Emits a parameterless method whose body is newobj on StructValueHolder's parameterless
	/// constructor.
	/// </summary>
	static Func<ListItemAccessor> CreateFactory( System.Type type )
	{
		var dynamicMethod = new DynamicMethod( string.Empty, typeof( ListItemAccessor ),
			Type.EmptyTypes );
		var generator = dynamicMethod.GetILGenerator();
		generator.Emit( OpCodes.Newobj, typeof( StructValueHolder<> ).MakeGenericType( type ).GetConstructor( Type.EmptyTypes ) );
		generator.Emit( OpCodes.Ret );

		return (Func<ListItemAccessor>)dynamicMethod.CreateDelegate( typeof( Func<ListItemAccessor> ) );
	}
	public static Func<ListItemAccessor> GetFactory( Type type )
	{
		Func<ListItemAccessor> constructor;
		// Known types skip IL generation; in a race both threads may emit, but GetOrAdd stores one
		// delegate.
		if( !factories.TryGetValue( type, out constructor ) )
			constructor = factories.GetOrAdd( type, CreateFactory( type ) );

		return constructor;
	}
}
