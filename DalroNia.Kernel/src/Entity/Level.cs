/*
 * Level holds a Name, Star and Post read from a DataRow. The DataRow constructor delegates to
 * Initialize, which can also refill an existing instance, and its direct int casts throw on a NULL
 * Star or Post.
 */
using DalroNia.Provider;
using System.Data;

namespace DalroNia.Kernel.Entity
{
	public class Level
	{
		public Level(DataRow rs)
		{
			this.Initialize(rs);
		}
		public Level()
		{
		}
		public string Name
		{
			get{return _Name;}
			set{_Name = value;}
		}
		public int Star
		{
			get{return _Star;}
			set{_Star = value;}
		}
		public int Post
		{
			get{return _Post;}
			set{_Post = value;}
		}
		public void Initialize(DataRow rs)
		{
			this.Name = rs["Name"].ToString();
			this.Star = (int)rs["Star"];
			this.Post = (int)rs["Post"];
		}
		private string _Name;
		private int _Star;
		private int _Post;
	}
}
