using System.Collections.Generic;
using System.Drawing;

namespace TemplateObjet.API
{
	#region class Polygon
	public class Polygon
	{
		//points that make up the polygon
		private List<PointF> _Points = new List<PointF>();

		//assorted convenience values
		private float _minX = float.MaxValue;
		/// <summary>
		/// Bounds start inverted so the first point sets both min and max.
		/// </summary>
		private float _minY = float.MaxValue;
		private float _maxX = float.MinValue;
		private float _maxY = float.MinValue;

		#region methods
		/// <summary>
		/// Add a new point to the polygon.
		/// </summary>
		/// <param name="Point">point you want to add to the polygon</param>
		public void AddPoint(PointF Point)
		{
			//add the point
			_Points.Add(Point);

			//adjust MinMax as appropriate
			if (Point.X > _maxX)
				_maxX = Point.X;
			if (Point.X < _minX)
				_minX = Point.X;
			if (Point.Y > _maxY)
				_maxY = Point.Y;
			if (Point.Y < _minY)
				_minY = Point.Y;
		}

		
		/// <summary>
		/// return the points that make up the polygon.
		/// returns COPIES... so you can mess around all
		/// you want, just won't touch the polygon.
		/// </summary>
		public PointF[] Points
		{
			// Copies the list, so changes to the array do not affect the polygon.
			get { return _Points.ToArray(); }
		}
		/// <summary>
		/// Determine if the point is inside the polygon
		/// </summary>
		/// <param name="test">point to test</param>
		/// <returns>true if it's in the polygon, false if it's outside of it</returns>
		public bool IsInside(PointF test)
		{
			//if we're totally outside the polygon, don't bother doing any more work!
			if (test.X < _minX || test.X > _maxX
			   || test.Y < _minY || test.Y > _maxY)
				return false;

			//now do the more precise calculations
			var points = this._Points;
			int i, j = points.Count - 1;
			bool result = false;
			for (i = 0; i < points.Count; i++)
			{
				PointF point_i = points[i];
				PointF point_j = points[j];
				// Even-odd ray cast: each edge crossing the horizontal through test left of test
				// toggles the result. The strict comparison avoids dividing by zero on horizontal
				// edges.
				if (point_i.Y > test.Y != point_j.Y > test.Y)
				{
					if (test.X < (point_j.X - point_i.X) * (test.Y - point_i.Y) / (point_j.Y - point_i.Y) + point_i.X)
					{
						result = !result;
					}
				}
				j = i;
			}
			return result;
		}
		#endregion methods
	}
	#endregion class Polygon
}
