/*
 * Defines two internal, parameterless marker attributes, each allowed once per assembly and not
 * inherited, and applies the first one to this assembly.
 */
using System;

[assembly: Xenocode.Client.Attributes.AssemblyAttributes.ProcessedByXenocode()]

namespace Xenocode.Client.Attributes.AssemblyAttributes 
	{
	
	[AttributeUsage(AttributeTargets.Assembly, Inherited=false, AllowMultiple=false)]
	internal class ProcessedByXenocode : Attribute
		{
		public ProcessedByXenocode() : base()
			{
			}
		}
		
	[AttributeUsage(AttributeTargets.Assembly, Inherited=false, AllowMultiple=false)]
	internal class SuppressDisassembly : Attribute
		{
		public SuppressDisassembly() : base()
			{
			}
		}
	}
