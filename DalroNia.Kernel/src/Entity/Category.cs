/*
 * Category holds one category row and collects its boards in one of two shapes: a flat Boards
 * list, or, when Horizontal is set, Rows of Row cells with Columns boards each. AddBoard places
 * boards as they arrive and skips hidden ones. Fix pads the last row with Empty boards, so Fix
 * belongs after the final AddBoard.
 */
using System;
using System.Data;
using System.Collections;

namespace DalroNia.Kernel.Entity
{
	/// <summary>
	///		Represents a category.
	/// </summary>
	public class Category
	{

		#region Fields
		private int _id;
		private string _name;
		private string _description;
		private bool _horizontal;
		private bool _visible;
		private int _sortId;
		private int _columns;
		private ArrayList _boards;				// ArrayList<Board>
		private ArrayList _rows;				// ArrayList<Row>
		/// <summary>
		/// _currentRow and _cellCount track the row AddBoard is filling. The count restarts at each
		/// new row.
		/// </summary>
		private Row _currentRow;				// Row
		private int _cellCount;					// int
		#endregion

		#region Constructors
		public Category()
		{
		}
		/// <summary>
		/// SortId is not read from the row and stays 0 unless it is set.
		/// </summary>
		public Category(DataRow rs)
		{
			this._id = (int)rs["CategoryID"];
			this._name = rs["CategoryName"].ToString();
			this._description = rs["CategoryDescription"].ToString();
			this._horizontal = (bool)rs["Horizontal"];
			this._visible = (bool)rs["Visible"];
			this._columns = (int)rs["Columns"];
		}
		#endregion

		#region Properties
		public int Id
		{
			get
			{
				return this._id;
			}
			set
			{
				this._id = value;
			}
		}
		public string CategoryName
		{
			get
			{
				return this._name;
			}
			set
			{
				this._name = value;
			}
		}
		public string Description
		{
			get
			{
				return this._description;
			}
			set
			{
				this._description = value;
			}
		}
		public bool Horizontal
		{
			get
			{
				return this._horizontal;
			}
			set
			{
				this._horizontal = value;
			}
		}
		public bool Visible
		{
			get
			{
				return this._visible;
			}
			set
			{
				this._visible = value;
			}
		}
		public int SortId
		{
			get
			{
				return this._sortId;
			}
			set
			{
				this._sortId = value;
			}
		}
		public int Columns
		{
			get
			{
				return this._columns;
			}
			set
			{
				this._columns = value;
			}
		}
		public double Width
		{
			get
			{
				// With 5 columns: 1/5*100-0.1 = 19.9.
				return (1.0 / this._columns) * 100.0 - 0.1;
			}
		}
		public ArrayList Boards
		{
			get
			{
				if (this._boards == null)
				{
					this._boards = new ArrayList();
				}
				return _boards;
			}
		}
		public ArrayList Rows
		{
			get
			{
				if (this._rows == null)
				{
					this._rows = new ArrayList();
				}
				return _rows;
			}
		}
		#endregion

		public void AddBoard(Board b)
		{
			if (b.Hidden)
				return;
			// Horizontal is read on each call, so a board lands in Rows or in Boards according to
			// its value at that moment. With 2 columns and boards A, B and C, A and B fill the
			// first row and C opens a second.
			if (Horizontal)
			{
				if (_currentRow == null)
				{
					_currentRow = new Row();
					Rows.Add(_currentRow);
				}
				if (this._cellCount >= this._columns)
				{
					this._cellCount = 0;
					_currentRow = new Row();
					_currentRow.Cells.Add(b);
					Rows.Add(_currentRow);
				}
				else
				{
					_currentRow.Cells.Add(b);
				}
				this._cellCount++;
				return;
			}
			Boards.Add(b);
		}
		/// <summary>
		/// Only a partly filled last row is padded; a full, empty or absent row is left alone, so a
		/// second call changes nothing. With 3 columns and one board in the last row, two Empty
		/// boards are added.
		/// </summary>
		public void Fix()
		{
			if (!Horizontal)
				return;
			if (!(Rows.Count > 0))
			{
				return;
			}
			Row row = (Row)Rows[Rows.Count - 1];
			if (row.Cells.Count == 0)
			{
				return;
			}
			if (row.Cells.Count == this._columns)
			{
				return;
			}
			while (this._columns > row.Cells.Count)
			{
				Board value = new Board();
				value.Empty = true;
				row.Cells.Add(value);
			}
		}
	}
}
