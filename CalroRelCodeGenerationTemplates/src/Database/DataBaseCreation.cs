/*
 * Builds a Visual Studio text-template class, derived from DataBaseCreationBase, that holds a
 * TemplateContext passed at construction. Warning 1591 about public members without XML
 * documentation stays off until the matching restore at the end.
 */
#pragma warning disable 1591

namespace CalroRel.CodeGeneration.Templates.Database
{
using System.Data.SqlClient;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using CalroRel.DataSynchronization;
using CalroRel.CommandLine;
using CalroRel.DataSynchronization.Providers;
using CalroRel.CodeGeneration.Context;

#line default
#line hidden
	
	/// <summary>
	/// Class to produce the template output
	/// </summary>
	
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "11.0.0.0")]
	public partial class DataBaseCreation : DataBaseCreationBase
	{
#line hidden

		private TemplateContext context;

		/// <summary>
		/// Stores the given context as-is with no null check, so a null argument is kept and the
		/// instance still constructs.
		/// </summary>
		public DataBaseCreation(TemplateContext context)
		{
			this.context = context;
		}
	}

#line default
#line hidden
}
#pragma warning restore 1591
