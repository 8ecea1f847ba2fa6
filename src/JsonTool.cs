/*
 * Converts between JSON text and game data: LoadFromFile and WriteToFile read or write a file
 * under dmParams.CachePath and delegate to a type's IJsonConvetable Parse or Write, while the
 * TryParse and ParseList helpers turn JSONObject nodes into enums, Vector3 values, lists and sets.
 * The parsing helpers report success through their bool result and fill the ref argument in place.
 * Several of them route failures through Log, which records the message and returns false. Writer
 * builds JSON text step by step and keeps a stack of container states, so commas and colons go in
 * between calls without the caller writing them.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

public class JsonTool
{
	/// <summary>
	/// Reports msg as a Unity error and passes it to dmSendErrorLog.Instance.SendSync, then returns
	/// r. Callers write "return Log(...)", so the default r of false becomes their failure result.
	/// </summary>
	public static bool Log( string msg, bool r = false )
	{
		Debug.LogError( msg );
		dmSendErrorLog.Instance.SendSync(msg);
		return r;
	}

	/**
	 * ファイルからJsonの解析を行ってメモリ上に展開する.
	 */
	public static bool LoadFromFile<Type>( string path, Type data ) where Type : class, IJsonConvetable, new()
	{
		string file = dmParams.CachePath + path;
		// A missing file returns false and leaves data untouched. Otherwise the result is Parse's
		// own verdict, and any exception while reading or parsing is swallowed and reported as
		// false.
		if ( !File.Exists( file ) )
		{
			return false;
		}
		try
		{
			string txt = File.ReadAllText( file );
			JSONObject json = new JSONObject( txt );

			return data.Parse( json );
		}
		catch
		{
			return false;
		}
	}

	/**
	 * メモリのデータをファイルに書き込む.
	 */
	public static bool WriteToFile<Type>( string path, Type data ) where Type : IJsonConvetable
	{
		string file = dmParams.CachePath + path;
		string dir = Path.GetDirectoryName( file );
		// The directory is created before the try block, so a failure to create it surfaces as an
		// exception rather than a false result.
		if ( Directory.Exists( dir ) == false )
		{
			Directory.CreateDirectory( dir );
		}

		try
		{
			// data.Write drives the writer, and the finished text is written in one call,
			// replacing any existing file.
			Writer writer = new Writer();
			data.Write( writer );
			File.WriteAllText( file, writer.ToString() );
			return true;
		}
		catch
		{
			return false;
		}
	}

	/**
	 * 列挙体の解析.
	 */
	public static bool TryParse<Type>( JSONObject json, ref Type value )
	{
		// Only a non-null JSON string is accepted, and on any failure value keeps what it held.
		// Enum.Parse matches names case-sensitively, so for a member Foo the string "Foo" succeeds
		// and "foo" fails. A Type that is not an enum makes Enum.Parse throw, which is caught as
		// false.
		if ( json == null )
		{
			return false;
		}
		if ( json.IsString == false || json.IsNull )
		{
			return false;
		}
		try
		{
			value = (Type)Enum.Parse( typeof( Type ), json.str );
			return true;
		}
		catch
		{
			return false;
		}
	}

	/**
	 * 3次元ベクトルの解析.
	 */
	public static bool TryParse( JSONObject json, ref Vector3 value )
	{
		// Accepts either a three-number array such as [1,2,3] or an object with numeric x, y and z
		// fields. value is set only after every component has been read, so a failed parse leaves
		// it unchanged.
		if ( json == null )
		{
			return false;
		}
		if ( json.IsArray )
		{
			if ( json.list.Count != 3 )
			{
				return false;
			}
			if ( json.list[0].IsNumber == false )
			{
				return false;
			}
			if ( json.list[1].IsNumber == false )
			{
				return false;
			}
			if ( json.list[2].IsNumber == false )
			{
				return false;
			}
			value.Set( json.list[0].f, json.list[1].f, json.list[2].f );
			return true;
		}
		// In object form, a missing or unreadable component is logged with just the field name
		// before returning false, while the array form fails silently.
		if ( json.IsObject )
		{
			float x = 0f;float y = 0f;float z = 0f;

			if ( !json.GetField( ref x, "x", null ) )
			{
				return Log( "x" );
			}

			if ( !json.GetField( ref y, "y", null ) )
			{
				return Log( "y" );
			}

			if ( !json.GetField( ref z, "z", null ) )
			{
				return Log( "z" );
			}
			
			value.Set( x,y,z );

			return true;
		}
		// Strings, numbers and any other node kind are not a vector.
		return false;
	}

	/**
	 * 列挙体のリストの解析
	 */
	public static bool ParseList( JSONObject json, ref List<int> lists )
	{
		// The list is cleared first, so absent or JSON null input gives an empty list with
		// success. A failure partway keeps the elements read before the bad one: [1,2,"a"] logs an
		// error and returns false with lists holding 1 and 2.
		lists.Clear();

		if ( json == null )
		{
			return true;
		}
		if ( json.IsNull )
		{
			return true;
		}
		if ( json.IsArray == false )
		{
			return Log( "ParseList is not array:" + json.ToString() );
		}

		foreach ( JSONObject i in json.list )
		{
			if ( i.IsNumber == false )
			{
				return Log( "ParseList must be number:[" + i.ToString() + "]" + json.ToString() );
			}

			lists.Add( (int)i.i );
		}

		return true;
	}
	/**
	 * 列挙体のリストの解析
	 */
	public static bool ParseList( JSONObject json, ref List<long> lists )
	{
		// Same rules as the int overload, keeping the integer value as long without narrowing.
		lists.Clear();

		if ( json == null )
		{
			return true;
		}
		if ( json.IsNull )
		{
			return true;
		}
		if ( json.IsArray == false )
		{
			return Log( "ParseList is not array:" + json.ToString() );
		}

		foreach ( JSONObject i in json.list )
		{
			if ( i.IsNumber == false )
			{
				return Log( "ParseList must be number:[" + i.ToString() + "]" + json.ToString()  );
			}

			lists.Add( i.i );
		}

		return true;
	}

	/**
	 * ブールのリストの解析
	 */
	public static bool ParseList( JSONObject json, ref List<bool> lists )
	{
		// Same rules as the int overload, but every element must be a JSON boolean.
		lists.Clear();

		if ( json == null )
		{
			return true;
		}
		if ( json.IsNull )
		{
			return true;
		}

		if ( json.IsArray == false )
		{
			return Log( "ParseList is not array:" + json.ToString() );
		}

		foreach ( JSONObject i in json.list )
		{
			if ( i.IsBool == false )
			{
				return Log( "ParseList must be bool:[" + i.ToString() + "]" + json.ToString() );
			}

			lists.Add( i.b );
		}

		return true;
	}

	/**
	 * IJsonConvetableを実装している型のリストの解析
	 */
	public static bool ParseList<Type>( JSONObject json, ref List<Type> lists ) where Type : class ,IJsonConvetable, new()
	{
		// Each element is parsed into a fresh Type instance. A failure is logged and returns
		// false, with the earlier elements kept.
		lists.Clear();

		if ( json == null )
		{
			return true;
		}
		if ( json.IsNull )
		{
			return true;
		}
		if ( json.IsArray == false )
		{
			return Log("ParseList is not array:" + json.ToString());
		}

		foreach ( JSONObject i in json.list )
		{
			// JSON null elements become null entries so positions stay aligned with the array;
			// [{...},null] gives two entries.
			if ( i.IsNull )
			{
				lists.Add( null );
				continue;
			}

			Type value = new Type();
			if ( value.Parse( i ) == false )
			{
				return Log( "ParseList Fail:" + i.ToString() );
			}

			lists.Add( value );
		}

		return true;
	}

	/**
	 * IJsonConvetableを実装している型のリストの解析
	 */
	public static bool ParseList<Type>( JSONObject json, ref HashSet<Type> lists ) where Type : IJsonConvetable, new()
	{
		// Unlike the list overloads, a non-array input or a failed element returns false without
		// logging.
		lists.Clear();

		if ( json == null )
		{
			return true;
		}
		if ( json.IsNull )
		{
			return true;
		}
		if ( json.IsArray == false )
		{
			return false;
		}

		foreach ( JSONObject i in json.list )
		{
			Type value = new Type();
			if( value.Parse( i ) == false )
			{
				return false;
			}

			// 重複の可能性があるので対応しています
			if( lists.Contains( value ) )
			{
				// HashSet.Add ignores an element equal to one already present, so this Remove is
				// what lets a later duplicate replace the earlier one, as judged by Type's
				// equality.
				lists.Remove( value );
			}

			lists.Add( value );
		}

		return true;
	}

	public static bool ParseList( JSONObject json, ref HashSet<string> list )
	{
		// A repeated string is ignored by HashSet.Add, so the first occurrence is kept. A
		// non-string element returns false without logging.
		list.Clear();

		if( json == null )
		{
			return true;
		}
		if( json.IsNull )
		{
			return true;
		}
		if( json.IsArray == false )
		{
			return false;
		}

		foreach( JSONObject i in json.list )
		{
			if( i.IsString == false )
			{
				return false;
			}

			list.Add( i.str );
		}

		return true;
	}


	/// <summary>
	/// A null list is created only when the first element is added. For null, JSON null or
	/// empty-array input a null list therefore stays null, yet the method still returns true.
	/// </summary>
	public static bool ParseList( JSONObject json, ref List<string> list )
	{
		if ( list != null ) 
		{
			list.Clear();
		}

		if( json == null )
		{
			return true;
		}
		if( json.IsNull )
		{
			return true;
		}
		if( json.IsArray == false )
		{
			return false;
		}

		foreach( JSONObject i in json.list )
		{
			if( i.IsString == false )
			{
				return false;
			}
			if ( list == null ) 
			{
				list = new List<string> ();
			}
			list.Add( i.str );
		}

		return true;
	}
		
	/**
	 * データ + シリアライズの処理
	 */
	public interface IJsonConvetable
	{
		/**
		 * 解析
		 */
		bool Parse( JSONObject json );

		/**
		 * 書き込み
		 */
		void Write( JsonTool.Writer writer );
	}


	/**
	 * jsonの文字列作成
	 */
	public class Writer
	{
		/// <summary>
		/// State of one open container: arrayFirst before any element and arrayValue after one.
		/// objectKeyFirst comes before the first key, objectKey when a key follows a finished pair,
		/// and objectValue when a key awaits its value.
		/// </summary>
		private enum state
		{
			none,
			arrayFirst,
			arrayValue,
			objectKeyFirst,
			objectKey,
			objectValue,
		}

		private StringBuilder sb = new StringBuilder();

		/// <summary>
		/// Holds one entry per open array or object, innermost last. Empty means top level, where
		/// no separators are written.
		/// </summary>
		private List<state> stack = new List<state>();

		private state GetState()
		{
			if ( stack.Count == 0 )
			{
				return state.none;
			}

			return stack[stack.Count-1];
		}

		/// <summary>
		/// At top level there is no entry to update, so a bare value leaves the state at none.
		/// </summary>
		private void SetState( state s )
		{
			if ( stack.Count > 0 )
			{
				stack[stack.Count-1] = s;
			}
		}

		/// <summary>
		/// Runs before each value or opening bracket. It puts a comma before a later array element
		/// or a later key, and a colon before an object value.
		/// </summary>
		private void PreWork()
		{
			state s = GetState();
			if ( s == state.arrayValue || s == state.objectKey )
			{
				sb.Append( ',' );
			}
			else if ( s == JsonTool.Writer.state.objectValue )
			{
				sb.Append( ':' );
			}
		}

		/// <summary>
		/// Runs after each value or closing bracket to advance the innermost container. For
		/// BeginObject, Write("a"), Write(1), Write("b"), Write(2), EndObject the state goes
		/// objectKeyFirst, "a", objectValue, :1, objectKey, ,"b", objectValue, :2, objectKey,
		/// giving {"a":1,"b":2}.
		/// </summary>
		private void PostWork()
		{
			state s = GetState();

			switch ( s )
			{
				case JsonTool.Writer.state.arrayFirst:
					SetState( JsonTool.Writer.state.arrayValue );
					break;
				case JsonTool.Writer.state.objectKeyFirst:
				case JsonTool.Writer.state.objectKey:
					SetState( JsonTool.Writer.state.objectValue );
					break;
				case JsonTool.Writer.state.objectValue:
					SetState( JsonTool.Writer.state.objectKey );
					break;
			}
		}

		/**
		 * 値の書き込み
		 */
		public Writer Write( object value )
		{
			// The branches run in order. string is caught before IEnumerable, since a string is
			// enumerable, and IDictionary before IEnumerable, which would otherwise write a
			// dictionary as an array.
			if ( null == value )
			{
				PreWork();
				sb.Append( "null" );
				PostWork();
			}
			else if ( value is string )
			{
				string v = value as string;
				PreWork();
				sb.Append( '\"' );
				foreach ( char c in v )
				{
					int e = "\"\\\b\f\n\r\t".IndexOf( c );
					sb.Append( e >= 0 ? "\\" + "\"\\bfnrt"[e] : c < ' ' ? "\\u" + ((int)c).ToString( "x4" ) : c.ToString() );
				}
				sb.Append( '\"' );
				PostWork();
			}
			else if ( value is IJsonConvetable )
			{
				// No PreWork or PostWork here; the separators for a nested IJsonConvetable come
				// from the calls its Write makes back on this writer.
				IJsonConvetable v = value as IJsonConvetable;
				v.Write( this );
			}
			else if ( value is System.Collections.IDictionary )
			{
				System.Collections.IDictionary dic = value as System.Collections.IDictionary;

				// Keys and values are enumerated in parallel, and each key is written as a JSON
				// string through ToString, so an int key 5 becomes "5".
				System.Collections.IEnumerator key = dic.Keys.GetEnumerator();
				System.Collections.IEnumerator val = dic.Values.GetEnumerator();

				BeginObject();
				while ( key.MoveNext() && val.MoveNext() )
				{
					Write( key.Current.ToString() );
					Write( val.Current );
				}
				EndObject();
			}
			else if ( value is System.Collections.IEnumerable )
			{
				System.Collections.IEnumerable l = value as System.Collections.IEnumerable;
				BeginArray();
				foreach ( var i in l )
				{
					Write( i );
				}
				EndArray();
			}
			else if ( value is bool )
			{
				bool v = (bool)value;
				PreWork();
				sb.Append( v ? "true" : "false" );
				PostWork();
			}
			else if ( value is Enum )
			{
				// Enums are written as their member name, the form the enum TryParse reads back.
				Write( value.ToString() );
			}
			else if ( value is Vector3 )
			{
				// A Vector3 becomes a three-number array, the array form the Vector3 TryParse
				// accepts.
				Vector3 v = (Vector3)value;
				BeginArray();
				Write( v.x );
				Write( v.y );
				Write( v.z );
				EndArray();
			}
			else
			{
				PreWork();
				// Numbers are written in the invariant culture, so a device with a comma decimal
				// separator still writes valid JSON.
				sb.Append( Convert.ToString( value, System.Globalization.CultureInfo.InvariantCulture ) );
				PostWork();
			}

			return this;
		}

		/**
		 * キーと値の書き込み
		 */
		public Writer Write<Type>( string key, Type value )
		{
			// Writes the key as a string and then the value, and the state stack turns the pair
			// into key:value. It is meant for use between BeginObject and EndObject.
			this.Write( key );
			this.Write( value );
			return this;
		}

		/**
		 * 配列の開始
		 */
		public Writer BeginArray()
		{
			PreWork();
			sb.Append( '[' );
			stack.Add( state.arrayFirst );
			return this;
		}

		/**
		 * 配列の終了
		 */
		public Writer EndArray()
		{
			// No PreWork here, so the bracket follows the last element directly. The pop comes
			// before PostWork so the whole array counts as one value of the enclosing container.
			sb.Append( ']' );
			stack.RemoveAt( stack.Count-1 );
			PostWork();
			return this;
		}

		/**
		 * オブジェクトの開始
		 */
		public Writer BeginObject()
		{
			PreWork();
			sb.Append( '{' );
			stack.Add( state.objectKeyFirst );
			return this;
		}

		/**
		 * オブジェクトの終了
		 */
		public Writer EndObject()
		{
			// As in EndArray, the object counts as a single value in its parent once it is popped.
			sb.Append( '}' );
			stack.RemoveAt( stack.Count-1 );
			PostWork();
			return this;
		}

		/**
		 * 内部の文字列の出力
		 */
		public override string ToString()
		{
			// Returns the text built so far, so calling it before every container is closed gives
			// an unfinished fragment.
			return sb.ToString();
		}
	}
}
