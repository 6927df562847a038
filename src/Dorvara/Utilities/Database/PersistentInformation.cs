/*
 * Persists objects to SQL Server tables, one table per class in the object's inheritance chain
 * below PersistentInformation, using per-type descriptors that are built once and cached. Insert,
 * SaveSelected and LoadSelected walk that chain from the most basic subclass down to the runtime
 * type and run one INSERT, UPDATE or SELECT per descriptor. Delete walks the chain the other way.
 * Field values move between the object and SQL through reflection: plain fields map to columns,
 * while ReferenceValue and LocalizedText fields are expanded into FieldBinding entries keyed by
 * LocalizedFieldKey. The accessLevel field is shared state that decides which fields may be read
 * or written, and load, insert, delete, TouchModifiedDate and AccessScope raise or reset it.
 * Inserts and updates run on the caller's ConnectionContext connection and transaction, while
 * loads and timestamp reads open their own connection.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Dorvara.Utilities.Database
{
	/// <summary>
	/// Base class for all persistent objects in the framework, handles
	/// persistence, management of objects, and access control.
	/// </summary>
	[Serializable]
	[System.CLSCompliant( false )]
	internal abstract class PersistentInformation
	{
		#region Public Members
		/// <summary>
		/// A statically defined object representing an empty search object.
		/// </summary>
		public static readonly ImportSettings searchAll = new ImportSettings(
			StringTable.GetString( -426038787 ),
			null,
			1,
			Int32.MaxValue,
			1,
			null,
			null );
		/// <summary>
		/// Cache of the descriptors created for each type.
		/// </summary>
		private static Dictionary<Type, PersistentInformationDescriptor> typeDescriptors = new Dictionary<Type, PersistentInformationDescriptor>( );

		/// <summary>
		/// Gets a value indicating whether this instance is testing.
		/// </summary>
		/// <value><c>true</c> if this instance is testing; otherwise, <c>false</c>.</value>
		public static bool IsTesting = false;

		/// <summary>
		/// Default constructor.
		/// </summary>
		public PersistentInformation( ) { }
		/// <summary>
		/// Constructor for testing.
		/// </summary>
		public PersistentInformation( int iduser, PersistentInformation iduserParent )
			: this( iduserParent )
		{
			// Runs after the owner constructor has set ownerObject. It writes id directly, so
			// SetId's once-only check is bypassed and any value can be given, including -1.
			id = iduser;
		}

		/// <summary>
		/// Constructor for owned creation.
		/// </summary>
		public PersistentInformation( PersistentInformation ownerObject )
		{
			// This is the only place ownerObject is assigned, so objects made with the default
			// constructor keep it null and fail EnsureOwner.
			this.ownerObject = ownerObject;
		}
		#endregion

		#region Protected Fields
		/// <summary>
		/// Indicates access level for this object, this prevents certain users
		/// from modifying, or viewing information for a particular object.
		/// </summary>
		protected AccessLevel accessLevel = AccessLevel.Private;

		/// <summary>
		/// The unique ID of the object in the database.
		/// </summary>
		[PrimaryKey]
		protected int id = -1;

		/// <summary>
		/// The owning object, or null. It is readonly, so it is fixed at construction.
		/// </summary>
		protected readonly PersistentInformation ownerObject;

		/// <summary>
		/// When true, Delete skips the CanDelete check. Nothing in this class assigns it.
		/// </summary>
		private bool isForcingDelete;

		#endregion
		#region Internal/Private Fields
		/// <summary>
		/// Gets the type descriptor for a type, creating it on first use.
		/// </summary>
		/// <param name="t">The type of the desired descriptor.</param>
		private static PersistentInformationDescriptor GetDescriptor( Type t )
		{
			// The dictionary is static and shared by every subclass, so the check and the insert
			// happen under one lock. Without the lock, two threads could both miss the key and the
			// second Add would throw. Each type therefore gets exactly one descriptor, which later
			// calls reuse.
			lock( typeDescriptors )
			{
				if( !typeDescriptors.ContainsKey( t ) )
					typeDescriptors.Add( t, new PersistentInformationDescriptor( t ) );
				return typeDescriptors[t];
			}
		}

		#region Identity

		/// <summary>
		/// Gets the id value.
		/// </summary>
		/// <value>The id value.</value>
		public int GetId( )
		{
			return id;
		}

		/// <summary>
		/// Sets the id value.
		/// </summary>
		/// <param name="iduser">The id value.</param>
		public void SetId( int iduser )
		{
			// -1 marks an unsaved object, so an id can be assigned only once. For example, on a
			// new object SetId(5) stores 5, and a later SetId(6) throws with 5 in the message.
			// Delete resets id to -1, after which SetId works again.
			if( id != -1 )
				throw new ApplicationException( StringTable.GetString( -426039357 ) + GetId( ) + StringTable.GetString( -426039404 ) );

			id = iduser;
		}

		/// <summary>
		/// Gets the level of access this user has to this object.
		/// </summary>
		public AccessLevel GetAccessLevel( )
		{
			return accessLevel;
		}

		/// <summary>
		/// Returns true if this object has not been persisted to the database yet.
		/// </summary>
		public bool IsNew( )
		{
			// Delete and the field initializer both use the -1 sentinel, so a deleted object
			// reports itself as new again.
			return id == -1;
		}

		#endregion

		/// <summary>
		/// Indicates if this object is blocked from being persisted.
		/// </summary>
		public bool IsBlockedFromSave( ) { return false; }

		/// <summary>
		/// Determines if the user has the required AccessLevel on the current object.  
		/// Throws an exception if not.
		/// </summary>
		public void RequireAccess( AccessLevel a )
		{
			// Compares the numeric order of the AccessLevel values, so the declaration order of
			// that enum defines which level counts as higher. The message carries both the
			// required level and the current level.
			if( GetAccessLevel( ) < a )
				throw new PersistenceException( StringTable.GetString( -426039433 ) + a + StringTable.GetString( -426039465 ) + GetAccessLevel( ) );
		}

		/// <summary>
		/// Throws an exception if this object does not have a parent object.
		/// </summary>
		protected void EnsureOwner( )
		{
			// For subclasses whose rows must belong to an owner. It only checks that the owner
			// reference was supplied at construction.
			if( ownerObject == null )
				throw new PersistenceException( StringTable.GetString( -426039498 ) );
		}

		/// <summary>
		/// Get all types derived from PersistentInformation, from the base to the most derived type.
		/// </summary>
		private List<Type> GetTypesBaseFirst( )
		{
			// The derived-first list is reversed in place. That list is freshly built on each
			// call, so the reversal affects nothing else.
			List<Type> types = GetTypesDerivedFirst( );
			types.Reverse( );
			return types;
		}

		/// <summary>
		/// Get all types derived from PersistentInformation, from the most derived type to the base.
		/// </summary>
		private List<Type> GetTypesDerivedFirst( )
		{
			List<Type> types = new List<Type>( );

			Type t = this.GetType( );
			// PersistentInformation itself is excluded, so no descriptor is ever built for the
			// base class. For C : B : PersistentInformation, the result is [C, B].
			while( t != typeof( PersistentInformation ) )
			{
				types.Add( t );
				t = t.BaseType;
			}

			return types;

		}
		#endregion

		#region Factory Methods
		/// <summary>
		/// Persists this object to the database.
		/// </summary>
		/// <param name="pm">Params filled with open connection.</param>
		public void Insert( ConnectionContext pm )
		{
			// Every field is validated before any SQL runs, so a FormatException leaves the
			// database untouched.
			ValidateFields( true, null );

			if( IsBlockedFromSave( ) )
			{
				throw new OperationNotAllowedException( );
			}

			// The base-first order matters. The base table's insert may generate the id
			// (ExecuteCommand reads it back), and derived tables that neither generate nor omit it
			// write GetId() as a literal into their INSERT. Derived rows therefore need the base
			// row inserted first.
			foreach( Type tp in GetTypesBaseFirst( ) )
			{
				ExecuteCommand( GetDescriptor( tp ), pm );
			}
		}

		/// <summary>
		/// Runs the INSERT for one descriptor's table and, for descriptors where IsEnabled is true,
		/// takes the generated id from its result set.
		/// </summary>
		protected void ExecuteCommand( PersistentInformationDescriptor dt, ConnectionContext pm )
		{
			// Get command for inserting this object.			
			SqlCommand command = BuildInsertCommand( dt );
			// Each per-type insert runs on the caller's connection and transaction, so all rows of
			// one object are part of the same transaction.
			command.Connection = pm.GetConnection( );
			command.Transaction = pm.GetTransaction( );

			// check if the id is autoset
			if( dt.IsEnabled( ) )
			{
				// When IsEnabled is true, the command text ends with an extra clause (added in
				// BuildInsertCommand) that returns rows. Those rows are read for the id column
				// named by the StringTable entry.
				SqlDataReader read = null;
				try
				{
					read = command.ExecuteReader( );
				}
				catch( SqlException exc )
				{
					// The SQL error is wrapped with the failing command text attached, to help
					// diagnose which type's insert failed.
					throw new SqlOperationException( exc.Message + StringTable.GetString( -426039525 ) + command.CommandText );
				}
				// If several rows come back, the last one wins. If none come back, id keeps its
				// previous value, and the check below throws when that value is still -1.
				while( read.Read( ) )
					id = Convert.ToInt32( read[StringTable.GetString( -426039540 )] );
				// The reader must be closed before the next descriptor's command can run on the
				// same connection.
				read.Close( );
				if( id == -1 )
					throw new SqlOperationException( );
			}
			else
			{
				try { command.ExecuteNonQuery( ); }
				catch( SqlException exc )
				{ throw new SqlOperationException( exc.Message + StringTable.GetString( -426039525 ) + command.CommandText ); }
			}

			// After a successful insert the object is at Private. That is the minimum UpdateFields
			// accepts, so a freshly inserted object can be saved without reloading.
			accessLevel = AccessLevel.Private;
		}

		/// <summary>
		/// Builds the INSERT for one descriptor. It first turns every reference entry and every
		/// localized culture into a FieldBinding. It then writes a column list and a matching
		/// @-parameter value list covering plain, primary and secondary fields, skipping Transient
		/// ones. When no columns apply, it uses a fixed alternate clause instead. FillParameters
		/// finally adds parameter values for the plain fields and the bindings.
		/// </summary>
		protected SqlCommand BuildInsertCommand( PersistentInformationDescriptor dt )
		{
			ReferenceValue reference = null;
			LocalizedText text = null;

			List<FieldBinding> list = new List<FieldBinding>();

			// Primary fields hold ReferenceValue objects. One binding is made per entry key and
			// culture pair. For example, entries "a" with en and fr plus "b" with en give three
			// bindings, filtered by (name,a,en), (name,a,fr) and (name,b,en). Null references,
			// null entry maps and null texts add nothing.
			foreach( Field f in dt.GetPrimaryFields().Values )
			{
				ReferenceValue fieldReference = (ReferenceValue)f.GetFieldInfo().GetValue( this );
				if( fieldReference == null )
					continue;

				if( fieldReference.GetEntries() != null )
					foreach( string k in fieldReference.GetEntries().Keys )
					{
						LocalizedText entryText = fieldReference.GetEntries()[k];

						if( entryText == null ) 
							continue;
						if( entryText.GetTextMap() != null )
							foreach( CultureInfo ci1 in entryText.GetTextMap().Keys )
							{
								FieldBinding p = new FieldBinding( );
								p.SetMember( f );
								p.SetReference( fieldReference );
								p.SetFilter( new LocalizedFieldKey( f.GetName(), k, ci1 ) );

								list.Add( p );
							}
					}

			}

			// Secondary fields hold LocalizedText. One binding is made per culture in its text
			// map, with a null value part in the key. Such a binding carries a text target and no
			// reference.
			foreach( Field f in dt.GetSecondaryFields().Values )
			{
				LocalizedText fieldText = (LocalizedText)f.GetFieldInfo().GetValue( this );
				if( fieldText == null )
					continue;
				foreach( CultureInfo k in fieldText.GetTextMap().Keys )
				{
					FieldBinding p = new FieldBinding( );
					p.SetMember( f );
					p.SetText( fieldText );
					p.SetFilter( new LocalizedFieldKey( f.GetName(), null, k ) );

					list.Add( p );
				}
			}


			// create sql statement
			StringBuilder statement = new StringBuilder( StringTable.GetString( -426039552 ) );
			statement.Append( dt.GetCategoryName() );

			// dry stays true for tables that are serializable without an auto id. Otherwise it is
			// true only if some field in any of the three groups is non-Transient. For example, an
			// IsEnabled descriptor whose fields are all Transient gets false and falls through to
			// the alternate clause below.
			bool dry = true;
			if( dt.IsEnabled( ) || !dt.CanSerialize( ) )
				dry = dt.GetFields( ).Values.Any( IsSettable )
					|| dt.GetPrimaryFields( ).Values.Any( IsSettable )
					|| dt.GetSecondaryFields( ).Values.Any( IsSettable );

			SqlCommand command = new SqlCommand( );

			if( dry )
			{
				statement.Append( StringTable.GetString( -426039585 ) );

				// The id column heads the list only for tables that take an explicit id. The value
				// list adds GetId() in the same leading position, so the columns and values stay
				// aligned.
				if( !dt.IsEnabled( ) && dt.CanSerialize( ) )
					statement.Append( StringTable.GetString( -426039596 ) );

				// The three groups must be written in the same order here and in the value list
				// below. Otherwise values would land in the wrong columns.
				foreach( Field f in dt.GetFields( ).Values )
					if( f.GetKind( ) != FieldKind.Transient )
					{
						statement.Append( f.GetName( ) );
						statement.Append( StringTable.GetString( -426037775 ) );
					}
				foreach( Field f in dt.GetPrimaryFields( ).Values )
					if( f.GetKind( ) != FieldKind.Transient )
					{
						statement.Append( f.GetName( ) );
						statement.Append( StringTable.GetString( -426037775 ) );
					}
				foreach( Field f in dt.GetSecondaryFields( ).Values )
					if( f.GetKind( ) != FieldKind.Transient )
					{
						statement.Append( f.GetName( ) );
						statement.Append( StringTable.GetString( -426037775 ) );
					}

				// Strips the trailing separator. This assumes the separator appended after each
				// name is exactly two characters.
				statement.Remove( statement.Length - 2, 2 ); // remove the last separator
				statement.Append( StringTable.GetString( -426039605 ) );
				if( !dt.IsEnabled( ) && dt.CanSerialize( ) )
				{
					// The id is written into the SQL text as an integer literal rather than passed
					// as a parameter. It was set by the base table's insert earlier in Insert's
					// loop.
					statement.Append( GetId( ) );
					statement.Append( StringTable.GetString( -426037775 ) );
				}
				foreach( Field f in dt.GetFields( ).Values )
					if( f.GetKind( ) != FieldKind.Transient )
					{
						statement.Append( '@' );
						statement.Append( f.GetName( ) );
						statement.Append( StringTable.GetString( -426037775 ) );
					}
				foreach( Field f in dt.GetPrimaryFields( ).Values )
				{
					if( f.GetKind( ) != FieldKind.Transient )
					{
						statement.Append( '@' );
						statement.Append( f.GetName( ) );
						statement.Append( StringTable.GetString( -426037775 ) );
						// Primary fields get their parameter here, holding the serialized
						// ReferenceValue. A null reference is replaced by a fixed StringTable
						// value, so the parameter is never null.
						reference = (ReferenceValue)f.GetFieldInfo( ).GetValue( this );
						command.Parameters.Add( new SqlParameter(
							StringTable.GetString( -426039624 ) + f.GetName( ),
							reference == null ? StringTable.GetString( -426039632 ) : reference.Serialize( ) ) );
					}
				}
				foreach( Field f in dt.GetSecondaryFields( ).Values )
				{
					if( f.GetKind( ) != FieldKind.Transient )
					{
						statement.Append( '@' );
						statement.Append( f.GetName( ) );
						statement.Append( StringTable.GetString( -426037775 ) );
						// Secondary fields are stored as the markup form of their LocalizedText. A
						// null text uses the same fixed StringTable value as a null reference.
						text = (LocalizedText)f.GetFieldInfo( ).GetValue( this );
						command.Parameters.Add( new SqlParameter(
							StringTable.GetString( -426039624 ) + f.GetName( ),
							text == null ? StringTable.GetString( -426039632 ) : text.ToMarkup( ) ) );
					}
				}
				statement.Remove( statement.Length - 2, 2 ); // remove the last separator
				statement.Append( ')' );
			}
			else
				statement.Append( StringTable.GetString( -426039640 ) );

			statement.Append( StringTable.GetString( -426039662 ) );

			// For tables that generate the id, a trailing clause naming the table is appended.
			// ExecuteCommand reads the id from the rows that clause returns.
			if( dt.IsEnabled( ) )
				statement.Append( StringTable.GetString( -426039669 ) ).Append( dt.GetCategoryName() ).Append( StringTable.GetString( -426039699 ) );

			command.CommandText = statement.ToString( );

			// forceAll is true, so every non-Transient plain field gets a parameter whatever the
			// current access level. The bindings list adds its own parameters as well.
			FillParameters( command, true, dt.GetFields( ).Values, list );

			return command;
		}

		/// <summary>
		/// Returns AccessLevel.None and leaves p as it was passed in. LoadRecord's custom-key
		/// branch tests p for null after calling it.
		/// </summary>
		protected AccessLevel ResolveAccessLevel( ref Tuple<string, string>[] p)
		{
			return AccessLevel.None;
		}
		#endregion

		#region Validation

		/// <summary>
		/// Accepts any filter, including null, so the check in SaveSelected passes as long as this
		/// returns true.
		/// </summary>
		public bool IsValidFilter( LocalizedFieldKey[] p)
		{
			return true;
		}

		#endregion

		#region Delete Code

		/// <summary>
		/// Both conditions must hold: the object has a database id, and its access level is at
		/// least System.
		/// </summary>
		public bool CanDelete( )
		{
			return !IsNew() && GetAccessLevel() >= AccessLevel.System;
		}

		/// <summary>
		/// Deletes this object from the database.
		/// </summary>
		/// <param name="pm">Params filled with open connection.</param>
		public void Delete( ConnectionContext pm )
		{
			// ensure we have necessary access rights to delete this object
			if(!isForcingDelete && !CanDelete())
				throw new DeleteNotAllowedException( StringTable.GetString( -426039719 ) );

			// delete this object from all descriptor types
			foreach( Type tp in GetTypesDerivedFirst( ) )
			{
				// This is the reverse of Insert's order, so each derived table's row is deleted
				// before the row of the type it derives from.
				ExecuteDelete( GetDescriptor( tp ), pm );
			}

			// set this objects id to -1
			id = -1;

		}

		/// <summary>
		/// Deletes this object from the table of one descriptor.
		/// </summary>
		/// <param name="dt"></param>
		/// <param name="pm"></param>
		public void ExecuteDelete( PersistentInformationDescriptor dt, ConnectionContext pm )
		{
			// create command 
			SqlCommand c = new SqlCommand( string.Empty, pm.GetConnection( ), pm.GetTransaction( ) );
			// The row condition is built from the descriptor's tags, as in BuildWhereClause. The
			// tag equal to the StringTable id key becomes an id parameter. Any other tag is looked
			// up in the bindings and contributes only when bound to a Field, using that field's
			// current text value from GetValueText.
			string sql = StringTable.GetString( -426039822 ) + dt.GetCategoryName() + StringTable.GetString( -426038613 );

			for( int i = 0; i < dt.GetTags().Length; i++ )
			{
				string s = dt.GetTags()[i];
				if( s == StringTable.GetString( -426038206 ) )
				{
					sql += StringTable.GetString( -426039839 );
					c.Parameters.Add( new SqlParameter(
						StringTable.GetString( -426039856 ),
						GetId( ) ) );
				}
				else
				{
					Field f;
					DescriptorField m = dt.GetBindings()[s];
					if( m.GetKind( ) == MemberKind.Field )
					{
						f = (Field)m.GetSource( );
						sql += f.GetName() + StringTable.GetString( -426039866 ) + f.GetName();
						c.Parameters.Add( new SqlParameter(
							StringTable.GetString( -426039624 ) + f.GetName( ),
							GetValueText( s ) ) );
					}
				}
				if( i < dt.GetTags( ).Length - 1 )
					sql += StringTable.GetString( -426039875 );
			}
			c.CommandText = sql;

			// execute command
			c.ExecuteNonQuery( );
			// After a successful delete the access level drops to None. Delete then also resets
			// id, so CanDelete is false for the object afterwards.
			accessLevel = AccessLevel.None;

		}
		#endregion

		#region String Persistence
		#region Cached Properties Access

		/// <summary>
		/// Loads the given fields of this object from the database.
		/// </summary>
		public void LoadInvariant( string[] fe )
		{
			// Parses the field names with a culture built from a fixed StringTable name, so the
			// result does not depend on the thread's culture.
			LoadWithCulture( new CultureInfo( StringTable.GetString( -426038795 ) ), fe );
		}
		public void LoadWithCulture( CultureInfo culture, string[] fe )
		{
			// The names are converted to LocalizedFieldKey values by
			// DataAccessHelpers.ParseLocalizedArray, and all loading goes through LoadSelected.
			LoadSelected( DataAccessHelpers.ParseLocalizedArray( fe, culture ) );
		}
		/// <summary>
		/// Loads the given fields of this object from the database, or all fields if none are given.
		/// </summary>
		/// <param name="field">The fields to load.</param>
		public void LoadSelected( IEnumerable<LocalizedFieldKey> field )
		{
			// The same key sequence is passed to every descriptor, and each one picks out the keys
			// it binds. The sequence is enumerated again on every pass, so it must support
			// re-enumeration. When the only key requested is the id key, the first (base) table is
			// enough and the loop stops after it.
			foreach( Type tp in GetTypesBaseFirst( ) )
			{
				LoadRecord( GetDescriptor( tp ), field );
				if( field != null && field.Count() == 1 && field.First( ).GetKey() == StringTable.GetString( -426038206 ) )
					break;
			}
		}

		/// <summary>
		/// Get the instance of an object contained in this object, or create one.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="fi">The FieldInfo for the object to get or create.</param>
		/// <returns></returns>
		private T GetOrCreate<T>( FieldInfo fi ) where T : new( )
		{
			// The containing object is created on first use with its parameterless constructor and
			// stored back into the field. Bindings that load or save into it therefore always have
			// a non-null target.
			T t = (T)fi.GetValue( this );
			if( t == null )
			{
				fi.SetValue( this, t = new T( ) );
			}
			return t;
		}

		/// <summary>
		/// Gets Sql WHERE clause in string form for this object.
		/// </summary>
		/// <param name="dt">Descriptor to get the where clause for.</param>
		/// <param name="command">Command to add parameters to.</param>
		/// <returns></returns>
		public string BuildWhereClause( PersistentInformationDescriptor dt, SqlCommand command )
		{
			// Joins one condition per descriptor tag with a StringTable separator and adds each
			// condition's parameter to command. For example, tags [idKey, "Code"] give the id
			// condition, a separator, then a condition on Code. This adds an id parameter and an
			// @Code parameter valued from GetValueText("Code"). A tag that is neither the id key
			// nor bound to a Field adds no condition text.
			string sql = string.Empty;

			for( int i = 0; i < dt.GetTags().Length; i++ )
			{
				string s = dt.GetTags()[i];
				if( s == StringTable.GetString( -426038206 ) )
				{
					sql += StringTable.GetString( -426039839 );
					command.Parameters.Add(
						new SqlParameter(
							StringTable.GetString( -426039856 ),
							GetId( ) ) );
				}
				else
				{
					Field f;
					DescriptorField t = dt.GetBindings()[s];
					if( t.GetKind( ) == MemberKind.Field )
					{
						f = (Field)t.GetSource( );
						sql += f.GetName() + StringTable.GetString( -426039866 ) + f.GetName();
						command.Parameters.Add( new SqlParameter(
							StringTable.GetString( -426039624 ) + f.GetName( ),
							GetValueText( s ) ) );
					}
				}
				if( i < dt.GetTags( ).Length - 1 )
					sql += StringTable.GetString( -426039875 );
			}
			return sql;
		}

		/// <summary>
		/// Loads the supplied fields of one descriptor type from the database.
		/// </summary>
		/// <param name="dt">The descriptor for the current type.</param>
		/// <param name="field">Fields to be loaded.</param>
		public void LoadRecord( PersistentInformationDescriptor dt, IEnumerable<LocalizedFieldKey> field )
		{
			// Loads one descriptor's columns into this object. The requested keys are split into
			// plain columns and localized bindings, or all plain fields are used when no keys are
			// given. A SELECT runs on a new connection with a read-uncommitted transaction. The
			// row is found by the where clause or by a custom key. Exactly one row is required,
			// and it is applied through ApplyRow.
			ICollection<Field> fields;

			// translate the fields to load from keys to Fields,
			// filter out localized and referenced properties

			List<FieldBinding> localizedBindings = new List<FieldBinding>();

			StringBuilder statement = new StringBuilder( StringTable.GetString( -426038599 ) );
			if( field != null && field.Any<LocalizedFieldKey>( ) )
			{
				bool updateSelf = false;
				List<Field> f1 = new List<Field>( );
				foreach( LocalizedFieldKey f in field )
				{
					Field fv;
					DescriptorField t;
					// The id key does not map to a field. It only flags that a fixed id column
					// fragment should head the select list.
					if( f.GetKey( ) == StringTable.GetString( -426038206 ) )
					{
						updateSelf = true;
						continue;
					}
					// Keys this descriptor does not bind are skipped without error, because
					// LoadSelected passes the same keys to every table in the chain.
					if( dt.GetBindings( ).TryGetValue( f.GetKey( ), out t ) && t.GetKind( ) == MemberKind.Field )
					{
						fv = (Field)t.GetSource( );
						// A key with a value part, or any ReferenceValue field, becomes a
						// reference binding. Otherwise a LocalizedText field becomes a text
						// binding, and every other field is a plain column.
						if( f.GetValue( ) != null || fv.GetFieldInfo( ).FieldType == typeof( ReferenceValue ) )
						{
							FieldBinding p = new FieldBinding( );
							p.SetMember( fv );
							p.SetReference( GetOrCreate<ReferenceValue>( fv.GetFieldInfo( ) ) );
							p.SetFilter( f );

							localizedBindings.Add( p );
						}
						else if( fv.GetFieldInfo( ).FieldType == typeof( LocalizedText ) )
						{
							FieldBinding p = new FieldBinding( );
							p.SetMember( fv );
							p.SetText( GetOrCreate<LocalizedText>( fv.GetFieldInfo( ) ) );
							p.SetFilter( f );

							localizedBindings.Add( p );
						}
						else
							f1.Add( fv );
					}
				}

				fields = f1;
				if( updateSelf )
					statement.Append( StringTable.GetString( -426039596 ) );
				foreach( Field n in f1 )
					statement.Append( n.GetName() ).Append( StringTable.GetString( -426037775 ) );
				// Localized columns are named by BuildLocalizedKeyWithSuffix from the key and the
				// field's length. ApplyRow later reads them back by key, value and culture.
				foreach( FieldBinding n in localizedBindings )
					statement.Append( DataAccessHelpers.BuildLocalizedKeyWithSuffix( n.GetFilter( ), n.GetMember( ).GetLength( ) ) ).Append( StringTable.GetString( -426037775 ) );


				// If this descriptor has nothing to load, the method returns before opening a
				// connection.
				if( f1.Count == 0 && localizedBindings.Count == 0 && !updateSelf )
					return;

				// Replaces the trailing two-character separator with a space before the table
				// fragment is added.
				statement.Remove( statement.Length - 2, 2 );
				statement.Append( ' ' );
			}
			else
			{
				// With no keys, every plain field is loaded. localizedBindings stays empty, so
				// ApplyRow touches no localized values.
				fields = dt.GetFields( ).Values;
				statement.Append( StringTable.GetString( -426039887 ) );
			}

			// The load uses its own connection and does not use a ConnectionContext. Uncommitted
			// rows of other transactions may therefore be read.
			SqlConnection connection = CreateConnection( );
			connection.Open( );
			SqlTransaction transaction = connection.BeginTransaction( IsolationLevel.ReadUncommitted );

			DataSet dataSet = new DataSet( );
			SqlDataAdapter dataAdapter = new SqlDataAdapter( );
			SqlCommand command;

			// A known id, or a non-serializable descriptor, locates the row through the
			// descriptor's tags. The access level is raised to at least Reconstruct by taking the
			// larger numeric value, so an existing higher level is kept.
			if( !dt.CanSerialize( ) || id != -1 )
			{
				statement.Append( StringTable.GetString( -426039898 ) );
				statement.Append( dt.GetCategoryName() );
				statement.Append( StringTable.GetString( -426038613 ) );

				command = new SqlCommand( );
				statement.Append( BuildWhereClause( dt, command ) );

				command.CommandText = statement.ToString( );
				command.Connection = connection;
				command.Transaction = transaction;

				accessLevel = (AccessLevel)Math.Max((int)accessLevel, (int)AccessLevel.Reconstruct);
			}
			else
				// custom primary key
			{
				// A new object of a serializable type has no id, so the row must be found by a key
				// that ResolveAccessLevel supplies through its ref argument.
				Tuple<string, string>[] customKey = null;
				accessLevel = (AccessLevel)Math.Max( (int)accessLevel, (int)ResolveAccessLevel( ref customKey ) );
				// Without a key there is no way to pick one row. The transaction and connection
				// are released before throwing.
				if( customKey == null )
				{
					// no custom key found
					transaction.Rollback( );
					connection.Close( );

					throw new MultipleRowsException( StringTable.GetString( -426039910 ) + GetType( ).Name + StringTable.GetString( -426038591 ) );
				}

				string sql = statement.ToString( ) + StringTable.GetString( -426039898 ) + dt.GetCategoryName() + StringTable.GetString( -426038613 );

				for( int i = 0; i < customKey.Length; i++ )
				{
					// Each key pair adds a condition on column Item1 with parameter Item1. A
					// separator goes between conditions but not after the last. For example, two
					// pairs give a condition on A, a separator, then a condition on B.
					sql = sql + customKey[i].Item1 + StringTable.GetString( -426039866 ) + customKey[i].Item1 + ( i == customKey.Length - 1 ? string.Empty : StringTable.GetString( -426039875 ) );
				}

				command = new SqlCommand( sql )
				{
					Connection = connection,
					Transaction = transaction
				};

				foreach( var pair in customKey )
					command.Parameters.Add( new SqlParameter( StringTable.GetString( -426039624 ) + pair.Item1, pair.Item2 ) );
			}

			// fill dataset

			dataAdapter.SelectCommand = command;
			try
			{
				// On a SQL error the transaction is rolled back and the connection closed before
				// the exception is rethrown with the command text.
				dataAdapter.Fill( dataSet );
			}
			catch( SqlException exc )
			{
				transaction.Rollback( );
				connection.Close( );
				throw new ApplicationException( exc.Message + StringTable.GetString( -426039632 ) + command.CommandText );
			}

			// The data is fully buffered in the DataSet, so the connection is closed before the
			// row is applied.
			transaction.Commit( );
			connection.Close( );

			// Exactly one row is accepted. Two or more rows throw MultipleRowsException. An empty
			// result throws RecordNotFoundException with the current id, which can be -1 for a
			// custom-key lookup.
			if( dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0 )
			{
				if( dataSet.Tables[0].Rows.Count > 1 )
					throw new MultipleRowsException( StringTable.GetString( -426039943 ) );

				DataRow row = dataSet.Tables[0].Rows[0];
				// When the result has the id column, id is overwritten from it. This is how a
				// custom-key load learns the object's id.
				if( dataSet.Tables[0].Columns[StringTable.GetString( -426038206 )] != null )
				{
					object idValue = row[StringTable.GetString( -426038206 )];
					id = Convert.ToInt32( idValue.ToString( ) );
				}

				ApplyRow( row, fields, localizedBindings );
			}
			else
				throw new RecordNotFoundException( id );
		}

		/// <summary>
		/// Saves the given fields, parsed with the given culture.
		/// </summary>
		public void SaveWithCulture( ConnectionContext p, CultureInfo culture, string[] fe )
		{
			// The names are parsed with the given culture, then go through the same path as
			// SaveSelected.
			SaveSelected( p, DataAccessHelpers.ParseLocalizedArray( fe, culture ) );
		}
		public void SaveSelected( ConnectionContext pm, LocalizedFieldKey[] field )
		{
			// Validates only the requested keys, or every field when field is null. The saving
			// then goes base-first, one UPDATE per table, with each table picking out the keys it
			// binds.
			ValidateFields( false, field );

			if( !IsValidFilter( field ) )
				throw new PersistenceException( StringTable.GetString( -426039980 ) );

			foreach( Type tp in GetTypesBaseFirst( ) )
			{
				UpdateFields( GetDescriptor( tp ), pm, field );
			}
		}

		/// <summary>
		/// Writes one descriptor's requested columns on the caller's connection and transaction. A
		/// serializable table needs the object to be persisted already, and the access level must
		/// be at least Private. Insert leaves the level at Private, and a load raises it to at
		/// least Reconstruct.
		/// </summary>
		public void UpdateFields( PersistentInformationDescriptor dt, ConnectionContext pm, LocalizedFieldKey[] field )
		{

			// ensure we have required access rights
			if( dt.CanSerialize( ) && IsNew( ) )
				throw new InsufficientAccessException( StringTable.GetString( -426040021 ) );
			if( accessLevel < AccessLevel.Private )
				throw new InsufficientAccessException( StringTable.GetString( -426040075 ) );

			// translate the fields to update from keys to Fields,
			// filter out localized and referenced properties

			Field f;
			FieldBinding p;
			FieldBinding p1;
			ICollection<Field> fields;

			List<FieldBinding> localizedBindings = new List<FieldBinding>();
			// An empty key array is treated like null, and every plain field of the descriptor is
			// updated.
			if( field != null && field.Length > 0 )
			{
				List<Field> list = new List<Field>();
				foreach( LocalizedFieldKey fieldKey in field )
				{
					DescriptorField m;
					if( dt.GetBindings().TryGetValue( fieldKey.GetKey(), out m ) && m.GetKind( ) == MemberKind.Field )
					{
						f = (Field)m.GetSource();
						if( fieldKey.GetValue() != null || f.GetFieldInfo().FieldType == typeof( ReferenceValue ) )
						{
							p = new FieldBinding();
							p.SetMember( f );
							p.SetReference( GetOrCreate<ReferenceValue>( f.GetFieldInfo() ) );
							p.SetFilter( fieldKey );

							localizedBindings.Add( p );
						}
						else if( f.GetFieldInfo().FieldType == typeof( LocalizedText ) )
						{
							p1 = new FieldBinding();
							p1.SetMember( f );
							p1.SetText( GetOrCreate<LocalizedText>( f.GetFieldInfo() ) );
							p1.SetFilter( fieldKey );

							localizedBindings.Add( p1 );
						}
						else
							list.Add( f );
					}
				}
				// As in LoadRecord, keys this descriptor does not bind are dropped, and reference
				// or localized fields are routed to bindings.
				fields = list;
			}
			else
				fields = dt.GetFields().Values;

			// build the sql command
			SqlCommand command = BuildUpdateCommand( dt, fields, localizedBindings );

			// null means no field was writable at the current access level, so nothing is
			// executed.
			if( command == null )
				return;

			command.Connection = pm.GetConnection( );
			command.Transaction = pm.GetTransaction( );

			command.ExecuteNonQuery( );
		}

		/// <summary>
		/// Looks up a foreign row and stores its reference in this object's row.
		/// </summary>
		/// <param name="dt">Descriptor to call method for.</param>
		/// <param name="paramTable">Name of the table containing the foreign links.</param>
		/// <param name="foreignId">Foreign id in the parameter table.</param>
		/// <param name="iduserForeignField">Name of the foreign field in the parameter table.</param>
		/// <param name="paramValueField">Name of the field in this object's table that receives the reference.</param>
		/// <param name="pm">Current set of params.</param>
		protected void ResolveReferenceByName( PersistentInformationDescriptor dt, string paramTable, int foreignId, string iduserForeignField, string paramValueField, ConnectionContext pm )
		{
			// query the foreign table
			SqlDataReader reader;
			// Reads a single value from paramTable, selecting column iduserForeignField for the
			// row whose id parameter is foreignId. If a non-empty value is found, a second command
			// on this descriptor's table is built from paramValueField and given this object's id
			// and the found value as parameters.
			string paramId = null;
			DataAccessHelpers.ParseLocalized( iduserForeignField, new CultureInfo( StringTable.GetString( -426038795 ) ) );
			string[] parts = new string [5];
			parts[0] = StringTable.GetString( -426038599 ); 
			parts[1] = iduserForeignField; 
			parts[2] = StringTable.GetString( -426040149 ); 
			parts[3] = paramTable; 
			parts[4] = StringTable.GetString( -426040169 );
			SqlCommand command, del;
			string s = string.Concat( parts );
			command = new SqlCommand(
				s,
				pm.GetConnection( ),
				pm.GetTransaction( ) );
			command.Parameters.Add( new SqlParameter(
				StringTable.GetString( -426039856 ),
				foreignId ) );
			reader = null;
			try
			{ reader = command.ExecuteReader( ); }
			catch( SqlException exc )
			{
				if( reader != null )
					reader.Close( );
				throw new SqlOperationException( exc.Message + StringTable.GetString( -426039525 ) + command.CommandText );
			}
			// read the foreign id
			while( reader.Read( ) )
				paramId = Convert.ToString( reader[StringTable.GetString( -426038777 )] );
			// The reader must be closed before the second command runs on the same connection.
			// When several rows match, the last row's value is the one kept.
			reader.Close( );

			// store the foreign id if found
			if( paramId != null && paramId.Length > 0 )
			{
				string deleteStr = StringTable.GetString( -426040191 ) + dt.GetCategoryName() + StringTable.GetString( -426040205 ) + paramValueField + StringTable.GetString( -426040217 );
				del = new SqlCommand(
					deleteStr,
					pm.GetConnection( ),
					pm.GetTransaction( ) );
				del.Parameters.Add( new SqlParameter(
					StringTable.GetString( -426039856 ),
					GetId( ) ) );
				del.Parameters.Add( new SqlParameter(
					StringTable.GetString( -426040247 ),
					paramId ) );
				del.ExecuteNonQuery( );
			}
		}

		/// <summary>
		/// Validates the specified value of a field.
		/// </summary>
		/// <param name="fi">Field to validate.</param>
		/// <param name="value">Value of the field.</param>
		/// <param name="fieldKey">The field key.</param>
		protected void ValidateFieldValue( Field fi, string value, LocalizedFieldKey fieldKey )
		{
			// An optional field with a null or empty value passes. A null value also passes for a
			// required field. An empty string on a required field still goes through the pattern
			// check. For example, a required field with value "" and a pattern that needs at least
			// one digit throws FormatException.
			if( !fi.IsRequired() ) 
				if( string.IsNullOrEmpty( value ) ) 
					return;

			if( value == null )
				return;

			// The message is the field's own format text when set, otherwise a StringTable
			// template filled with the field name.
			if( fi.GetPattern() != null && !fi.GetPattern().Match( value ).Success )
				throw new System.FormatException( fi.GetFormat() ?? string.Format( StringTable.GetString( -426040259 ), fi.GetName() ) );
		}
		/// <summary>
		/// Validates the values of a field, including its localized and referenced values.
		/// </summary>
		/// <param name="fi">Field to check.</param>
		/// <param name="fieldKey">The field key.</param>
		protected void ValidateField( Field fi, LocalizedFieldKey fieldKey )
		{
			// Reads the field's current value by reflection and checks the text values the key
			// selects. Only ReferenceValue, LocalizedText and string fields are checked, and
			// fields of other types always pass.
			ReferenceValue reference;
			LocalizedText text;
			object o = fi.GetFieldInfo( ).GetValue( this );
			if( fi.GetFieldInfo().FieldType == typeof( ReferenceValue ) )
			{
				reference = (ReferenceValue)o;
				if( reference != null )
				{
					// A null key comes from ValidateFields' validate-everything path, and it
					// checks every text in every entry. A specific key checks only the value that
					// key addresses.
					if( fieldKey.GetKey( )==null && reference.GetEntries() != null )
					{
						foreach( LocalizedText entry in reference.GetEntries( ).Values )
						{
							if( entry.GetTextMap() != null )
								foreach( string s1 in entry.GetTextMap().Values )
									ValidateFieldValue( fi, s1, fieldKey );
						}
					}
					else
					{
						ValidateFieldValue( fi, reference.GetValue(fieldKey), fieldKey );
						return;
					}
				}
			}
			else if( fi.GetFieldInfo( ).FieldType == typeof( LocalizedText ) )
			{
				text = (LocalizedText)o;
				if( text != null )
				{
					// With a null key, every culture's text is checked. Otherwise only the text
					// for the key's culture is checked.
					if( fieldKey.GetKey() == null && text.GetTextMap() != null )
					{
						foreach( string s in text.GetTextMap( ).Values )
							ValidateFieldValue( fi, s, fieldKey );
					}
					else
					{
						ValidateFieldValue( fi, text.GetText( fieldKey.GetCulture( ) ), fieldKey );
						return;
					}
				}
			}
			else if( fi.GetFieldInfo( ).FieldType == typeof( string ) )
				ValidateFieldValue( fi, (string)o, fieldKey );
		}

		/// <summary>
		/// Validates the given fields of this object, or all fields if none are given.
		/// </summary>
		public void ValidateFields( bool throwIfAllFail , LocalizedFieldKey[] fields )
		{
			// Runs base-first over every type in the chain. With keys, only those bound as Fields
			// in each descriptor are validated. Without keys, every Field binding is validated
			// with an all-null key, which makes ValidateField check all values.
			foreach( Type tp in GetTypesBaseFirst( ) )
			{
				var d1 = GetDescriptor( tp );

				if( fields!=null )
					foreach( LocalizedFieldKey f in fields )
					{
						DescriptorField m;
						if( d1.GetBindings().TryGetValue( f.GetKey(), out m ) && m.GetKind( ) == MemberKind.Field )
							ValidateField( (Field)m.GetSource( ), f );
					}
				else
				{
					foreach( DescriptorField d in d1.GetBindings().Values )
						if( d.GetKind( )==MemberKind.Field )
							ValidateField( (Field)d.GetSource( ), new LocalizedFieldKey( null, null, null ) );
				}
			}
		}

		/// <summary>
		/// Validates every field of every type in the chain, as Insert does before writing.
		/// </summary>
		public void Validate()
		{
			ValidateFields(true, null);
		}

		/// <summary>
		/// Maps the given fields to their column names.
		/// </summary>
		/// <param name="a">AccessLevel for permissions check.</param>
		/// <param name="processAll">If set, unknown fields cause an exception.</param>
		public void MapColumnNames( AccessLevel a, bool processAll, string prefix, Dictionary<LocalizedFieldKey,string> pl, LocalizedFieldKey[] field )
		{
			// Fills pl with the column name for each key. When a prefix is given, names are
			// prefixed with it plus a StringTable separator. The id key maps to itself. Other keys
			// are resolved against the first descriptor in base-first order that binds them.
			string fname = (prefix != null ? prefix + StringTable.GetString( -426038815 ) : string.Empty);

			for( int i = 0; i < field.Length; i++ )
			{
				var f = field[i];
				if ( f.GetKey() == StringTable.GetString( -426038206 ) )
				{
					if( !pl.ContainsKey(f) ) 
						pl.Add(f, fname + f.GetKey() );
				}
				else
				{
					DescriptorField m = null;
					// TryGetValue sets m to null when a descriptor lacks the key, so after the
					// loop m is null unless some descriptor matched.
					foreach( Type tp in GetTypesBaseFirst( ) )
						if( GetDescriptor( tp ).GetBindings().TryGetValue( f.GetKey(), out m  ) )
							break;

					// Unknown or non-field keys throw only when processAll is set. Otherwise they
					// are mapped below, without the prefix.
					if( m == null || m.GetKind() != MemberKind.Field) 
						if( processAll ) 
							throw new System.ApplicationException( StringTable.GetString( -426040296 ) + f.GetKey() + StringTable.GetString( -426040314 ) );

					if( m!=null && m.GetKind()==MemberKind.Field )
					{
						Field boundField = (Field)m.GetSource();
						// Asking for a field whose read access is above a throws, rather than
						// omitting the field silently.
						if( boundField.GetReadAccess() > a )
							throw new PersistenceException( StringTable.GetString( -426040332 ) + f.GetKey() + StringTable.GetString( -426040358 ) );

						// The key is renamed to the bound field's name, and the caller's array is
						// updated with the new name as well.
						if( f.GetKey()!=boundField.GetName())
						{
							f.SetKey( boundField.GetName() );
							field[i].SetKey( boundField.GetName() );
						}

						// Add is used without a ContainsKey guard here, so a key that appears
						// twice in field and is localized or has a value part throws
						// ArgumentException. The other branches skip duplicates.
						if( f.GetValue()!=null || boundField.GetFieldInfo().FieldType == typeof( LocalizedText ) )
							pl.Add( f, fname + DataAccessHelpers.BuildLocalizedKeyWithSuffix( f, boundField.GetLength() ) );
						else
						{ if( !pl.ContainsKey( f ) ) pl.Add( f, fname + f.GetKey() + StringTable.GetString( -426040385 ) + DataAccessHelpers.GetLocalizedKey( f ) ); }
					}
					else { if( !pl.ContainsKey( f ) ) pl.Add( f, f.GetKey() + StringTable.GetString( -426040385 ) + DataAccessHelpers.GetLocalizedKey( f ) ); }
				}
			}
		}

		/// <summary>
		/// Maps the given fields to their column names, rejecting unknown fields.
		/// </summary>
		/// <param name="a">AccessLevel for permissions check.</param>
		internal void MapColumns( AccessLevel a, Dictionary<LocalizedFieldKey,string> pl, LocalizedFieldKey[] field)
		{
			// processAll is true and no prefix is used, so any key that is not a bound field
			// throws.
			MapColumnNames( a, true, null, pl, field );
		}

		/// <summary>
		/// Assigns a persistent object to a reference field of this object.
		/// </summary>
		/// <param name="fieldName">Field to assign.</param>
		public void AssignReference( string fieldName, PersistentInformation obj )
		{
			// Stores obj in the first field with that name found in base-first order. The field's
			// declared type must be a strict subclass of PersistentInformation, and obj is stored
			// as given, null included.
			Field f;

			foreach( Type tp in GetTypesBaseFirst( ) )
			{
				f = GetDescriptor( tp ).GetFields()[fieldName];
				if( f != null )
				{
					if( !f.GetFieldInfo().FieldType.IsSubclassOf(typeof(PersistentInformation) ))
						throw new System.ApplicationException( StringTable.GetString( -426040296 ) + fieldName + StringTable.GetString( -426040398 ) );

					f.GetFieldInfo().SetValue(this, obj);
					return;
				}
			}
			throw new System.ApplicationException( StringTable.GetString( -426040296 ) + fieldName + StringTable.GetString( -426040314 ) );
		}

		public void SetField( string fe, string value )
		{
			// Uses the same fixed StringTable culture as LoadInvariant and GetValueText.
			SetFieldWithCulture( fe, value, new CultureInfo( StringTable.GetString( -426038795 ) ) );
		}
		public void SetFieldWithCulture( string fe, string value, CultureInfo culture )
		{
			// throwIfNotFound is true, so an unknown field name throws.
			AssignValue( fe, value, culture, true );
		}
		/// <summary>
		/// Saves a single field with a string value, based on an identifier which can be a language identifier or a multi-language specifier.
		/// </summary>
		/// <param name="fe">The name of the field to save to.</param>
		/// <param name="value">The value to save.</param>
		/// <param name="culture">A language specifier or language identifier.</param>
		public void AssignValue( string fe, string value, CultureInfo culture, bool throwIfNotFound )
		{
			Field f;
			// The name is parsed into a key with the given culture. The first descriptor in
			// base-first order that binds the key handles the value, and conversion depends on the
			// member's kind and declared type.
			LocalizedFieldKey fieldKey = DataAccessHelpers.ParseLocalized(fe, culture);

			foreach( Type tp in GetTypesBaseFirst( ) )
			{
				DescriptorField m;
				if( !GetDescriptor( tp ).GetBindings().TryGetValue( fieldKey.GetKey(), out m  ) )
					continue;

				if( m.GetKind() == MemberKind.Field )
				{
					f = (Field)m.GetSource();
					// A ReferenceValue field is set this way only when the key has a value part.
					// The containing object is created if missing.
					if( fieldKey.GetValue() != null && f.GetFieldInfo().FieldType == typeof( ReferenceValue ) )
					{
						ReferenceValue reference = GetOrCreate<ReferenceValue>( f.GetFieldInfo() );
						reference.SetValue( fieldKey, value );
					}
					else if( f.GetFieldInfo().FieldType == typeof( LocalizedText ) )
					{
						LocalizedText text = GetOrCreate<LocalizedText>( f.GetFieldInfo() );
						text.SetText( fieldKey.GetCulture( ), value );
					}
					else if( f.GetFieldInfo( ).FieldType.IsSubclassOf( typeof( PersistentInformation ) ) )
					{
						// A null value clears the reference. Otherwise the value must parse as an
						// int.
						if( value == null )
						{
							f.GetFieldInfo( ).SetValue( this, null );
							return;
						}

						// The referenced type is created with its public parameterless
						// constructor. The object only carries the id, at Reconstruct access, and
						// is not loaded from the database.
						PersistentInformation iobj = (PersistentInformation)Activator.CreateInstance( f.GetFieldInfo( ).FieldType );
						if( !int.TryParse( value, out _ ) )
							throw new System.FormatException( StringTable.GetString( -426040429 ) + value + StringTable.GetString( -426040450 ) + fieldKey.GetKey( ) + StringTable.GetString( -426038710 ) );

						iobj.SetId( Convert.ToInt32( value ) );
						iobj.accessLevel = AccessLevel.Reconstruct;
						f.GetFieldInfo( ).SetValue( this, iobj );
					}
					else if( f.GetFieldInfo().FieldType == typeof( string ))
					{
						// Inside an ASP.NET request, non-read-only string fields are HTML-encoded
						// before being stored. Outside a request, the value is stored as given.
						if(System.Web.HttpContext.Current!=null && !f.IsReadOnly())
							value = System.Web.HttpContext.Current.Server.HtmlEncode( value );
						f.GetFieldInfo().SetValue( this, value );
					}
					else if( f.GetFieldInfo( ).FieldType == typeof( int ) )
						f.GetFieldInfo( ).SetValue( this, Convert.ToInt32( value ) );
					else if( f.GetFieldInfo( ).FieldType == typeof( byte ) )
						f.GetFieldInfo( ).SetValue( this, Convert.ToByte( value ) );
					else if( f.GetFieldInfo().FieldType == typeof( bool ))
					{ if( value!=null )f.GetFieldInfo().SetValue( this, (value.ToLower() == StringTable.GetString( -426038084 )) ); }
					else if( f.GetFieldInfo( ).FieldType == typeof( DateTime ) )
						f.GetFieldInfo( ).SetValue( this, Convert.ToDateTime( value ) );
					else if( f.GetFieldInfo( ).FieldType == typeof( decimal ) )
					{
						// A single leading dollar sign is removed, so "$12.50" becomes "12.50"
						// before Convert.ToDecimal parses it with the current culture.
						if( !string.IsNullOrEmpty( value ) && value[0] == '$' ) value = value.Remove( 0, 1 );
						f.GetFieldInfo( ).SetValue( this, Convert.ToDecimal( value ) );
					}
					else if( f.GetFieldInfo().FieldType == typeof( float ))
						f.GetFieldInfo().SetValue( this, Convert.ToSingle( value ) );
					else if( f.GetFieldInfo().FieldType.IsSubclassOf( typeof( Enum ) ))
						f.GetFieldInfo().SetValue( this, Enum.Parse( f.GetFieldInfo().FieldType, value, true ) );
					else
						throw new System.ApplicationException( StringTable.GetString( -426040490 ) + fe + StringTable.GetString( -426040513 ) );
				}
				else if( m.GetKind()==MemberKind.FieldInfo && ((FieldInfo)m.GetSource()).FieldType == typeof(string) )
				{
					// Plain FieldInfo and PropertyInfo string members are HTML-encoded whenever a
					// request is present, whether or not they are read-only.
					if(System.Web.HttpContext.Current!=null)
						value = System.Web.HttpContext.Current.Server.HtmlEncode( value );
					((FieldInfo)m.GetSource()).SetValue(this, value);
				}
				else if( m.GetKind()==MemberKind.PropertyInfo && ((PropertyInfo)m.GetSource()).PropertyType==typeof(string) && ((PropertyInfo)m.GetSource()).CanWrite)
				{
					if(System.Web.HttpContext.Current!=null)
						value = System.Web.HttpContext.Current.Server.HtmlEncode( value );
					((PropertyInfo)m.GetSource()).SetValue(this, value, null);
				}
				// The method returns after the first descriptor that binds the key, even if
				// nothing was assigned, such as a non-string or unwritable property.
				return;
			}

			// When the name is not bound anywhere, the call either throws or does nothing.
			if( throwIfNotFound )
				throw new System.ApplicationException( StringTable.GetString( -426040296 ) + fe + StringTable.GetString( -426040314 ) );
		}

		/// <summary>
		/// Get the value of the indicated field as text.
		/// </summary>
		/// <param name="fe">The field to get the value for.</param>
		public string GetValueText( string fe )
		{
			// Formats the value with the fixed StringTable culture. BuildWhereClause and
			// ExecuteDelete use this to produce their parameter values.
			return FormatFieldValue( fe, new CultureInfo( StringTable.GetString( -426038795 ) ) );
		}

		/// <summary>
		/// Get the value of the field indicated with the given cultureinfo.
		/// </summary>
		/// <param name="fe">The field to get the value for.</param>
		/// <param name="culture">The culture to get the value for.</param>
		public string FormatFieldValue( string fe, CultureInfo culture )
		{
			// Two special keys are answered directly: one returns the id, the other the current
			// access level's name. Neither involves a descriptor.
			if( fe == StringTable.GetString( -426038206 ) ) 
				return id.ToString( );
			if( fe == StringTable.GetString( -426040537 ) )
				return GetAccessLevel().ToString();

			Field f;
			LocalizedFieldKey fieldKey = DataAccessHelpers.ParseLocalized(fe, culture);
			DescriptorField m;
			string val;
			ReferenceValue reference;
			LocalizedText text;
			PropertyInfo pi;
			object o;
			foreach( Type tp in GetTypesBaseFirst( ) )
			{
				// A null lookup result moves on to the next descriptor. A member kind the switch
				// does not handle also falls through to the next descriptor.
				m = GetDescriptor( tp ).GetBindings()[fieldKey.GetKey()];
				if( m == null ) continue;
				try
				{
					switch( m.GetKind() )
					{
						case MemberKind.Field:
							f=(Field)m.GetSource();
							// The branch is chosen as in AssignValue. ReferenceValue with a value
							// part reads that entry, LocalizedText reads the key's culture, and
							// other fields are formatted by DataAccessHelpers.FormatValue. A
							// missing container gives null.
							if( fieldKey.GetValue() != null && f.GetFieldInfo().FieldType == typeof( ReferenceValue ) )
							{
								reference = (ReferenceValue)f.GetFieldInfo().GetValue( this );
								val = reference == null ? null : reference.GetValue(fieldKey);
							}
							else if( f.GetFieldInfo().FieldType == typeof( LocalizedText ) )
							{
								text = (LocalizedText)f.GetFieldInfo().GetValue( this );
								val = text == null ? null : text.GetText(fieldKey.GetCulture());
							}
							else
							{
								val = DataAccessHelpers.FormatValue( f.GetFieldInfo( ).GetValue( this ), f.GetFieldInfo().FieldType );
							}
							return val;
						case MemberKind.PropertyInfo:
							pi = (PropertyInfo)m.GetSource( );
							val = DataAccessHelpers.FormatValue( pi.GetValue( this, null ), pi.PropertyType );
							return val;						
						case MemberKind.FieldInfo:
							o = ((FieldInfo)m.GetSource()).GetValue(this);
							val = o!=null ? o.ToString() : null;
							return val;
					}
				}
				catch(System.Reflection.TargetInvocationException exc)
				{
					// A property getter that throws surfaces here. Only the inner exception's
					// message is kept, prefixed with the key.
					throw new ApplicationException( StringTable.GetString( -426040555 ) + fieldKey.GetKey() + StringTable.GetString( -426040588 ) + exc.InnerException.Message );
				}
			}
			// null is returned when no descriptor binds the key.
			return null;
		}

		/// <summary>
		/// Call a method with the given name in this class with the given arguments as serialized string values.
		/// The return value is assumed to be a query result.
		/// </summary>
		public QueryResult InvokeCustomQuery( string fi, ImportSettings a, string[] fe )
		{
			// Finds the first method in base-first order registered under the name fi. That method
			// must accept exactly (ImportSettings, string[]) and return a QueryResult, or the
			// invoke or the cast throws.
			MethodInfo m; 
			foreach( Type tp in GetTypesBaseFirst( ) )
			{
				m = GetDescriptor( tp ).GetMethodMap()[fi];
				if( m != null )
				{
					object[] p = new object[2];
					p[0] = a;
					p[1] = fe;
					try
					{return (QueryResult)m.Invoke(this, p);}
					catch( System.Reflection.TargetInvocationException exc )
					{ throw new ApplicationException( exc.InnerException.Message + StringTable.GetString( -426038873 ) + exc.InnerException.StackTrace + StringTable.GetString( -426040598 ) ); }
				}
			}
			throw new ApplicationException( StringTable.GetString( -426040606 ) + fi + StringTable.GetString( -426040314 ) );
		}
		#endregion

		#region Internal Helper Methods

		/// <summary>
		/// Gets update sql command for object.
		/// </summary>
		private SqlCommand BuildUpdateCommand( PersistentInformationDescriptor dt, IEnumerable<Field> field, IEnumerable<FieldBinding> localizedBindings )
		{
			// Builds the UPDATE text for one table. Assignments cover the plain fields the current
			// access level may write, with Optional fields included only when non-null, followed
			// by the where clause. Further statements are appended for each writable localized
			// binding. null is returned when nothing qualifies.
			StringBuilder update = new StringBuilder( StringTable.GetString( -426040191 ) );
			update.Append( dt.GetCategoryName() ).Append( StringTable.GetString( -426040205 ) );
			SqlCommand command;

			bool hasUpdates = false;
			foreach( Field f in field )
			{
				if( f.GetKind() == FieldKind.Transient ) continue;
				if( GetAccessLevel() >= f.GetWriteAccess() )
				{
					if( f.GetKind() != FieldKind.Optional || f.GetFieldInfo().GetValue( this ) != null )
					{
						update.Append( f.GetName() ).Append( StringTable.GetString( -426039866 ) ).Append( f.GetName() ).Append( StringTable.GetString( -426037775 ) );
						hasUpdates = true;
					}
				}
			}

			// The command is created before the where clause is built, so BuildWhereClause can add
			// its id and tag parameters to it.
			command = new SqlCommand( );
			// When no plain field qualified, the prefix is cleared, so the text starts directly
			// with the per-binding statements.
			if( !hasUpdates )
				update.Clear( );
			else
			{
				// remove last separator
				update.Remove( update.Length - 2, 2 );
				update.Append( StringTable.GetString( -426038613 ) ).Append( BuildWhereClause( dt, command ) );
			}

			foreach( FieldBinding p in localizedBindings )
			{
				if( p.GetMember().GetKind() == FieldKind.Transient ) continue;
				if( GetAccessLevel() >= p.GetMember().GetWriteAccess() )
				{
					if( p.GetMember().GetKind()!=FieldKind.Optional || p.GetMember().GetFieldInfo().GetValue(this)!=null)
					{
						// Reference bindings write the key, value and culture into the SQL text
						// itself, and text bindings write the key and culture. Their values arrive
						// as parameters named the same way by FillParameters.
						if( p.GetReference() != null )
							update.Append( StringTable.GetString( -426040191 ) )
								.Append( dt.GetCategoryName() ).Append( StringTable.GetString( -426040205 ) )
								.Append( p.GetFilter().GetKey() )
								.Append( StringTable.GetString( -426040626 ) )
								.Append( p.GetFilter().GetValue() )
								.Append( StringTable.GetString( -426040660 ) )
								.Append( p.GetFilter().GetValue() )
								.Append( StringTable.GetString( -426040685 ) )
								.Append( StringTable.GetString( -426040191 ) )
								.Append( dt.GetCategoryName() ).Append( StringTable.GetString( -426040205 ) )
								.Append( p.GetFilter().GetKey() )
								.Append( StringTable.GetString( -426040626 ) )
								.Append( p.GetFilter().GetValue() ).Append( '/' ).Append( p.GetFilter().GetCulture() )
								.Append( StringTable.GetString( -426040739 ) ).Append( p.GetFilter().GetCulture() )
								.Append( StringTable.GetString( -426039239 ) ).Append( p.GetFilter().GetCulture() )
								.Append( StringTable.GetString( -426040759 ) ).Append( p.GetFilter().GetCulture() )
								.Append( StringTable.GetString( -426040771 ) ).Append( p.GetFilter().GetValue() )
								.Append( StringTable.GetString( -426040804 ) )
								.Append( StringTable.GetString( -426040191 ) )
								.Append( dt.GetCategoryName() ).Append( StringTable.GetString( -426040205 ) )
								.Append( p.GetFilter().GetKey() )
								.Append( StringTable.GetString( -426040834 ) )
								.Append( p.GetFilter().GetValue() ).Append( '/' ).Append( p.GetFilter().GetCulture() )
								.Append( StringTable.GetString( -426040867 ) )
								.Append( p.GetFilter().GetKey() ).Append( StringTable.GetString( -426038213 ) ).Append( p.GetFilter().GetValue() ).Append( StringTable.GetString( -426038213 ) ).Append( p.GetFilter().GetCulture() )
								.Append( StringTable.GetString( -426040908 ) );
						else
							update.Append( StringTable.GetString( -426040191 ) )
								.Append( dt.GetCategoryName() ).Append( StringTable.GetString( -426040205 ) )
								.Append( p.GetFilter().GetKey() )
								.Append( StringTable.GetString( -426040626 ) ).Append( p.GetFilter().GetCulture() )
								.Append( StringTable.GetString( -426040739 ) ).Append( p.GetFilter().GetCulture() )
								.Append( StringTable.GetString( -426039239 ) ).Append( p.GetFilter().GetCulture() )
								.Append( StringTable.GetString( -426040759 ) ).Append( p.GetFilter().GetCulture() )
								.Append( StringTable.GetString( -426040936 ) )
								.Append( StringTable.GetString( -426040191 ) )
								.Append( dt.GetCategoryName() ).Append( StringTable.GetString( -426040205 ) )
								.Append( p.GetFilter().GetKey() )
								.Append( StringTable.GetString( -426040834 ) ).Append( p.GetFilter().GetCulture() )
								.Append( StringTable.GetString( -426040867 ) )
								.Append( p.GetFilter().GetKey() ).Append( StringTable.GetString( -426038213 ) ).Append( p.GetFilter().GetCulture() )
								.Append( StringTable.GetString( -426040908 ) );
						hasUpdates = true;
					}
				}
			}

			if( !hasUpdates )
				return null;
			// When no plain field was written, BuildWhereClause never ran. The id parameter is
			// then added explicitly, which the per-binding statements rely on.
			command.CommandText = update.ToString();

			// make sure the id parameter is set
			if( command.Parameters.Count == 0 )
				command.Parameters.Add(new SqlParameter( StringTable.GetString( -426039856 ), GetId()));

			// fill in the values for the parameters in the command-string
			FillParameters( command, false, field, localizedBindings );

			return command;
		}
		/// <summary>
		/// Assigns all fields in the datarow and returned fields list to the object.
		/// </summary>
		private void ApplyRow( DataRow dr, IEnumerable<Field> field, IEnumerable<FieldBinding> localizedBindings )
		{
			// Copies one result row into this object. Only fields and bindings the current access
			// level may read are copied. Values that are DBNull leave the field unchanged, except
			// decimal fields, which become 0.
			Field f = null;
			object o = null;

			foreach( Field f1 in field )
			{
				f = f1;
				if( GetAccessLevel() >= f.GetReadAccess() )
				{
					o = dr[f.GetName()];
					if( o != null && o != DBNull.Value )
					{
						// A reference to another persistent type is rebuilt from its id column as
						// an unloaded instance. Its access level is Reconstruct, or this object's
						// level when the field is marked ignored.
						if( f.GetFieldInfo().FieldType.IsSubclassOf( typeof( PersistentInformation ) ) )
						{
							PersistentInformation iobj = (PersistentInformation)Activator.CreateInstance(f.GetFieldInfo().FieldType );
							iobj.SetId( Convert.ToInt32( o ) );
							iobj.accessLevel = f.IsIgnored() ? accessLevel : AccessLevel.Reconstruct;

							f.GetFieldInfo().SetValue( this, iobj );
							continue;
						}

						// Strings are trimmed, which removes the padding that fixed-width
						// character columns return.
						if( o.GetType() == typeof( string ))
						{
							string s = ((string)o).Trim();
							o=s;
						}
						
						// The raw column value is assigned, so its runtime type must be assignable
						// to the field's type or reflection throws.
						f.GetFieldInfo().SetValue( this, o );
					}
					else if( f.GetFieldInfo().FieldType == typeof( decimal ))
						f.GetFieldInfo().SetValue( this, new decimal(0) );
				}
			}

			foreach( FieldBinding p in localizedBindings )
			{
				if( GetAccessLevel() >= p.GetMember().GetReadAccess() )
				{
					// ApplyRow chooses reference or text handling by whether the key has a value
					// part. The columns are named key, separator, value, separator, culture, or
					// key, separator, culture. For example, key Title, value V and culture en-US
					// give Title, V and en-US joined by the StringTable separator.
					if( p.GetFilter().GetValue() != null )
					{
						var column = p.GetFilter().GetKey() + StringTable.GetString( -426038213 ) + p.GetFilter().GetValue() + StringTable.GetString( -426038213 ) + p.GetFilter().GetCulture();
						var value = dr[column];
						if( value != null && value != DBNull.Value )
							p.GetReference().SetValue( p.GetFilter(), value.ToString() );
					}
					else
					{
						object value = dr[p.GetFilter().GetKey() + StringTable.GetString( -426038213 ) + p.GetFilter().GetCulture()];
						if( value != null && value != DBNull.Value )
							p.GetText().SetText( p.GetFilter().GetCulture(), value.ToString() );
					}
				}
			}
		}

		/// <summary>
		/// Fills in command parameters with its data.
		/// </summary>
		/// <param name="command">The command to add the parameters to.</param>
		private void FillParameters( SqlCommand command, bool forceAll, IEnumerable<Field> field, IEnumerable<FieldBinding> localizedBindings )
		{
			// Adds one parameter per plain field and per binding. Because && binds tighter than
			// ||, forceAll alone admits every non-Transient field. Without it, a field needs write
			// access and must be either non-Optional or non-null, the same rule BuildUpdateCommand
			// uses to choose columns.
			Field f = null;
			object o = null;

			foreach( Field f1 in field )
			{
				f = f1;
				o = f.GetFieldInfo().GetValue(this);
				if( f.GetKind() == FieldKind.Transient )
					continue;

				if( forceAll || GetAccessLevel() >= f.GetWriteAccess() && ( f.GetKind() != FieldKind.Optional || o != null ) )
				{
					// Fields whose names start with a fixed StringTable prefix are sent as
					// SmallDateTime. Their value is the DateTime's string form in the current
					// culture.
					if( f.GetName().StartsWith( StringTable.GetString( -426040985 ) ) )
					{
						string p = StringTable.GetString( -426039624 ) + f.GetName();
						command.Parameters.Add( p, SqlDbType.SmallDateTime );
						command.Parameters[p].Value = ( (DateTime)o ).ToString();
						continue;
					}
					// References to other persistent objects are stored as their id, or DBNull
					// when unset.
					if( f.GetFieldInfo().FieldType.IsSubclassOf( typeof( PersistentInformation ) ) )
					{
						PersistentInformation obj = (PersistentInformation)o;

						command.Parameters.Add( new SqlParameter( StringTable.GetString( -426039624 ) + f.GetName(),
							obj != null ? (object)obj.GetId() : DBNull.Value ) );
					}
					else if( f.GetFieldInfo( ).FieldType == typeof( decimal ) )
					{
						// -1 acts as a "no value" marker for decimals and is written as DBNull.
						decimal m = (decimal)o;
						command.Parameters.Add( new SqlParameter( StringTable.GetString( -426039624 ) + f.GetName( ),
							m == -1m ? (object)DBNull.Value : o ) );
					}
					else
						command.Parameters.Add( new SqlParameter( StringTable.GetString( -426039624 ) + f.GetName(), o == null ? (object)DBNull.Value : o ) );
				}
			}
			
			foreach( FieldBinding p in localizedBindings )
			{
				string s;
				s = null;
				if( p.GetReference() != null )
				{ s = p.GetReference().GetValue( p.GetFilter() ); } else
				{ s = p.GetText().GetText( p.GetFilter().GetCulture() ); }
				// A missing or empty localized value is replaced by a fixed StringTable value, so
				// the parameter is never null.
				s = s == null || s.Length == 0 ? StringTable.GetString( -426039632 ) : s;
				// The parameter name is built like ApplyRow's column names: key, then value when
				// it is a reference binding, then culture, joined by the StringTable separator.
				command.Parameters.Add( new SqlParameter( p.GetFilter().GetKey() + StringTable.GetString( -426038213 ) + ( p.GetReference()!=null ? p.GetFilter().GetValue() + StringTable.GetString( -426038213 ) : string.Empty ) + p.GetFilter().GetCulture(), s ) );
			}
		}
		#endregion
		#endregion

		#region Object Retrieval and Lookup
		/// <summary>
		/// Uses the first property map in base-first order that returns a property for the key. The
		/// property's value must be a DateTime, or the unboxing cast throws. When no map matches,
		/// false is returned and output keeps its value.
		/// </summary>
		public bool TryGetDateProperty( LocalizedFieldKey fi, ref DateTime output)
		{
			foreach( Type tp in GetTypesBaseFirst( ) )
			{
				PropertyInfo p = GetDescriptor( tp ).GetPropertyMap()[ fi.GetKey() ];
				if( p != null )
				{
					output = ( DateTime )p.GetValue(this, null);
					return true;
				}
			}
			return false;
		}
		#endregion
		#region Miscellaneous
		/// <summary>
		/// Reads the stored date of this object from the database.
		/// </summary>
		public DateTime GetTimestamp( )
		{
			// Uses the first table in base-first order that has the fixed StringTable field. It
			// reads that table's column for this id on a new read-uncommitted connection.
			// default(DateTime) is returned when no table has the field or no row matches.
			Field fObj;
			DateTime d = new DateTime();
			foreach( Type tp in GetTypesBaseFirst( ) )
			{
				fObj = GetDescriptor( tp ).GetFields()[StringTable.GetString( -426040998 )];
				if( fObj != null )
				{
					SqlCommand command = new SqlCommand( StringTable.GetString( -426041017 )
							+ GetDescriptor( tp ).GetCategoryName()
							+ StringTable.GetString( -426040169 ) );
					command.Parameters.Add( new SqlParameter( StringTable.GetString( -426039856 ), GetId() ) );
					var connection = CreateConnection();
					connection.Open();
					var transaction = connection.BeginTransaction(IsolationLevel.ReadUncommitted);
					command.Connection = connection;
					command.Transaction = transaction;

					try
					{
						SqlDataReader reader = command.ExecuteReader();
						while( reader.Read() )
							d = Convert.ToDateTime(reader[StringTable.GetString( -426038777 )]);
						reader.Close();
						transaction.Commit();
					}
					finally
					{
						// The connection is closed in finally, so an exception from the reader
						// does not leave it open.
						connection.Close();
					}
					break;
				}

			}
			return d;
		}
		#endregion
		#region Access Management
		/// <summary>
		/// Sets the date field to now and saves it, raising the access level to system for this object.
		/// </summary>
		public void TouchModifiedDate( ConnectionContext pm )
		{
			// Sets the fixed StringTable date field to the current UTC time and updates only that
			// column, in the first table that has it. The access level is raised to System so the
			// write is permitted. On failure the previous level is restored, and on success it
			// stays at System.
			Field fObj;

			foreach( Type tp in GetTypesBaseFirst( ) )
			{
				fObj = GetDescriptor( tp ).GetFields()[ StringTable.GetString( -426040998 ) ];
				if( fObj != null )
				{
					fObj.GetFieldInfo().SetValue( this, DateTime.UtcNow );
					var acc = accessLevel;
					accessLevel = AccessLevel.System;
					try
					{
						UpdateFields( GetDescriptor( tp ), pm, new LocalizedFieldKey[] { new LocalizedFieldKey( StringTable.GetString( -426040998 ), null, null) } );
						return;
					}
					catch( Exception )
					{ accessLevel = acc; throw; }
				}

			}
			// Reached only when no type in the chain has the date field.
			throw new ApplicationException( StringTable.GetString( -426041060 ) );
		}

		#endregion
		#region Static Helper Methods
		protected static SqlConnection CreateConnection( )
		{
			// The connection is returned unopened. Callers open it and are responsible for closing
			// it.
			return new SqlConnection( DataAccessHelpers.GetConnectionString( ) );
		}
		/// <summary>
		/// Gets whether the field can be set (and obtained) at all.
		/// </summary>
		/// <param name="fi">The field to examine.</param>
		private static bool IsSettable( Field fi )
		{ return fi.GetKind() != FieldKind.Transient; }
		#endregion
		#region Private Helper Classes
		/// <summary>
		/// Ties one Field to the container that holds its localized value, either a ReferenceValue
		/// or a LocalizedText, together with the key that selects the value. A non-null reference
		/// marks a reference binding in FillParameters and BuildUpdateCommand.
		/// </summary>
		private sealed class FieldBinding
		{
			private Field member;
			private LocalizedText text;
			private ReferenceValue reference;
			private LocalizedFieldKey filter;

			public Field GetMember( )
			{
				return this.member;
			}

			public void SetMember( Field member )
			{
				this.member = member;
			}

			public LocalizedText GetText( )
			{
				return this.text;
			}

			public void SetText( LocalizedText text )
			{
				this.text = text;
			}

			public ReferenceValue GetReference( )
			{
				return this.reference;
			}

			public void SetReference( ReferenceValue reference )
			{
				this.reference = reference;
			}

			public LocalizedFieldKey GetFilter( )
			{
				return this.filter;
			}

			public void SetFilter( LocalizedFieldKey filter )
			{
				this.filter = filter;
			}
		}

		/// <summary>
		/// Temporarily sets the access level of an object, restoring it when disposed.
		/// </summary>
		public sealed class AccessScope : IDisposable
		{
			/// <summary>
			/// The object whose access level is temporarily changed. It is cleared on Leave, so a
			/// second Dispose throws NullReferenceException.
			/// </summary>
			private PersistentInformation target;
			private AccessLevel previousLevel;
			private AccessLevel scopeLevel;

			/// <summary>
			/// The new level takes effect immediately. Dispose is an explicit interface member, so
			/// the scope is meant for a using block or a cast to IDisposable.
			/// </summary>
			public AccessScope( PersistentInformation target, AccessLevel level )
			{
				this.target = target;
				scopeLevel = level;
				Enter( );
			}

			void IDisposable.Dispose( )
			{
				Leave( );
			}

			private void Enter( )
			{
				// The level in force before the scope is saved so Leave can restore it. Nested
				// scopes therefore restore correctly only if they are disposed in reverse order.
				previousLevel = target.GetAccessLevel( );
				target.accessLevel = scopeLevel;
			}

			private void Leave( )
			{
				target.accessLevel = previousLevel;
				target = null;
			}
		}
		#endregion
	}
}
