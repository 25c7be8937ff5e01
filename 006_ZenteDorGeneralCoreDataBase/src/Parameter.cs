/*
 * Describes one stored-procedure argument: its name, value, type, direction and size. DataBase
 * turns each instance into an OleDbParameter in array order. For Out and InOut directions, it
 * writes the returned value back into Value. The constructors differ in which fields they take and
 * in how they default Size.
 */
using System;

namespace ZenteDor.General.Core.DataBase
{
	public class Parameter : MarshalByRefObject
	{		
		#region Enumerations
		
		public enum Directions
		{
			In,
			Out,
			InOut,
			Return
		}
		
		public enum Types
		{
			Boolean,
			Char,
			Currency,
			Date,
			Decimal,
			Numeric,
			Single,
			Varchar
		}
		

		#endregion

		#region Member Variables
		
		private string strParameterName;
		private object oParameterValue;
		private Types oType;
		private Directions oDirection;
		/// <summary>
		/// Public, and also reached through Size; both read and write the same value.
		/// </summary>
		public int intSize;

		#endregion

		#region Properties

		/// <summary>
		/// Get/Set the parametre direction
		/// </summary>
		public Directions Direction
		{
			get 
			{
				return oDirection;
			}
			set 
			{
				this.oDirection = value;
			}
		}

		/// <summary>
		/// Get/Set the parameter name/ref
		/// </summary>
		public string Name
		{
			get 
			{
				return this.strParameterName;
			}
			set 
			{
				this.strParameterName = value;
			}
		}

		/// <summary>
		/// Get/Set the parameter value;
		/// </summary>
		public object Value
		{
			get 
			{
				return this.oParameterValue;
			}
			set 
			{
				this.oParameterValue = value;
			}
		}

		/// <summary>
		/// Get/Set the parameter type;
		/// </summary>
		public Types Type
		{
			get 
			{
				return oType;
			}
			set 
			{
				oType = value;
			}
		}

		/// <summary>
		/// Get/Set the parameter size;
		/// </summary>
		public int Size
		{
			get 
			{
				return intSize;
			}
			set 
			{
				intSize = value;
			}
		}

		#endregion

		#region Constructor
		
		public Parameter(string name,object value)
		{
			strParameterName  = name;
			oParameterValue   = value;
			oType             = Types.Varchar;
			// The size is the text length, for example "abc" gives 3 and null gives 0, which can
			// truncate a longer output value.
			intSize =  Convert.ToString(value).Length;
            oDirection        = Directions.In;
		}

		/// <summary>
		/// Size is derived only for Varchar and Char. For example, 12345 with Types.Char gives 5,
		/// while Types.Numeric leaves the size at 0.
		/// </summary>
		public Parameter(string name,object value, Types type)
		{
			strParameterName  = name;
			oParameterValue   = value;
			oType             = type;

			if(type == Types.Varchar || type == Types.Char)
				intSize       = Convert.ToString(value).Length;

			oDirection        = Directions.In;
		}


		public Parameter(string name,object value,Directions direction)
		{
			strParameterName  = name;
			oParameterValue   = value;
			oDirection        = direction;
			oType             = Types.Varchar;
			intSize           = Convert.ToString(value).Length;
		}

		/// <summary>
		/// Size is 0 here whatever the type, leaving the length to the provider or to a later Size
		/// assignment.
		/// </summary>
		public Parameter(string name,object value,Types type,Directions direction)
		{
			strParameterName  = name;
			oParameterValue   = value;
			oDirection        = direction;
			oType             = type;
			intSize           = 0;
		}

		/// <summary>
		/// The only constructor that takes an explicit size, which is needed when an output value
		/// may be longer than the input.
		/// </summary>
		public Parameter(string name,object value,Types type,int size,Directions direction)
		{
			strParameterName  = name;
			oParameterValue   = value;
			oDirection        = direction;
			oType             = type;
			intSize           = size;
		}
		#endregion
	}
}
