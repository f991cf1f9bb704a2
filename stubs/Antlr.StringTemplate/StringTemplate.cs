// Stand-in for the StringTemplate 2 library for .NET (Antlr.StringTemplate), which no registry serves.
// It holds only the members the forum calls and hands the work on to StringTemplate 4 (NuGet Domemtech.StringTemplate4):
// a group is a directory of raw "<name>.st" template bodies with $...$ delimiters.
using System.Reflection;
using System.Text;
using Antlr4.StringTemplate;
using Antlr4.StringTemplate.Misc;

namespace Antlr.StringTemplate
{
	public class StringTemplateGroup
	{
		private readonly TemplateGroup group;

		public StringTemplateGroup(string name, string rootDir)
		{
			group = new TemplateRawGroupDirectory(rootDir, Encoding.UTF8, '$', '$');
			group.RegisterModelAdaptor(typeof(object), new ExactNameAdaptor());
		}

		public StringTemplate GetInstanceOf(string name)
		{
			Template t = group.GetInstanceOf("/" + name.TrimStart('/'));
			if (t == null)
				return null;
			// attributes set on an instance declare arguments on its compiled template: keep them off the shared one
			t.impl = t.impl.Clone();
			return new StringTemplate(t);
		}
	}

	public class StringTemplate
	{
		private readonly Template template;

		internal StringTemplate(Template template)
		{
			this.template = template;
		}

		public void SetAttribute(string name, object value)
		{
			template.Add(name, value);
		}

		/// <summary>adds each value under the name</summary>
		public void SetAttribute(string aggrSpec, params object[] values)
		{
			foreach (object value in values)
				template.Add(aggrSpec, value);
		}

		public override string ToString()
		{
			return template.Render();
		}
	}

	/// <summary>$obj.name$ reads the member of exactly that name first (main.user is not main.User)</summary>
	internal class ExactNameAdaptor : ObjectModelAdaptor
	{
		public override object GetProperty(Interpreter interpreter, TemplateFrame frame, object o, object property, string propertyName)
		{
			// the most derived member of that name, as a "new" member hides the base one
			for (System.Type t = o.GetType(); propertyName != null && t != null; t = t.BaseType)
			{
				BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;
				PropertyInfo p = t.GetProperty(propertyName, flags);
				if (p != null && p.GetIndexParameters().Length == 0)
					return p.GetValue(o, null);
				FieldInfo f = t.GetField(propertyName, flags);
				if (f != null)
					return f.GetValue(o);
			}
			return base.GetProperty(interpreter, frame, o, property, propertyName);
		}
	}
}
