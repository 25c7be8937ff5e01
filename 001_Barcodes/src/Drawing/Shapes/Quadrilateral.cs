/*
 * Holds a string payload, an integer rotation and four corner points, each corner as separate
 * float X and Y properties. The properties only read and write backing fields, with no checks or
 * derived values.
 */
namespace Drawing.Shapes
{
	internal class Quadrilateral
	{
		public string Data
		{
			get
			{
				return this.data;
			}
			set
			{
				this.data = value;
			}
		}

		public int Rotation
		{
			get
			{
				return this.rotation;
			}
			set
			{
				this.rotation = value;
			}
		}

		/// <summary>
		/// Corner order and shape are not enforced; any four points, repeated ones included, are
		/// stored as given.
		/// </summary>
		public float X1
		{
			get
			{
				return this.x1;
			}
			set
			{
				this.x1 = value;
			}
		}

		public float Y1
		{
			get
			{
				return this.y1;
			}
			set
			{
				this.y1 = value;
			}
		}

		public float X2
		{
			get
			{
				return this.x2;
			}
			set
			{
				this.x2 = value;
			}
		}

		public float Y2
		{
			get
			{
				return this.y2;
			}
			set
			{
				this.y2 = value;
			}
		}

		public float X3
		{
			get
			{
				return this.x3;
			}
			set
			{
				this.x3 = value;
			}
		}

		public float Y3
		{
			get
			{
				return this.y3;
			}
			set
			{
				this.y3 = value;
			}
		}

		public float X4
		{
			get
			{
				return this.x4;
			}
			set
			{
				this.x4 = value;
			}
		}

		public float Y4
		{
			get
			{
				return this.y4;
			}
			set
			{
				this.y4 = value;
			}
		}

		private string data;

		private int rotation;

		private float x1;

		private float y1;

		private float x2;

		private float y2;

		private float x3;

		private float y3;

		private float x4;

		private float y4;
	}
}
