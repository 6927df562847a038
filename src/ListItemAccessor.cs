using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Reflection.Emit;

abstract class ListItemAccessor
{
	public abstract System.Type GetElementType();

	public abstract object GetValue();

	public abstract void SetValue( object p0 );

	public abstract void __nacfe62835d906ec7f68f555c( ListItemAccessor p0 );

	public abstract void CopyToList( System.Collections.IList p0, int p1 );

	public abstract void CopyFromList( System.Collections.IList p0, int p1 );


	/// <summary>
	/// Cached per element type, since building a factory emits IL.
	/// </summary>
	private static ConcurrentDictionary<Type, Func<ListItemAccessor>> factories = new System.Collections.Concurrent.ConcurrentDictionary<System.Type, System.Func<ListItemAccessor>>();
	/// <summary>
	/// Emits a method that only calls StructValueHolder&lt;type&gt;'s parameterless constructor,
	/// avoiding reflection on each creation.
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
		// GetOrAdd receives an already built factory, hence the lookup first. Racing callers may
		// build extras, but only one is stored.
		if( !factories.TryGetValue( type, out constructor ) )
			constructor = factories.GetOrAdd( type, CreateFactory( type ) );

		return constructor;
	}
}
