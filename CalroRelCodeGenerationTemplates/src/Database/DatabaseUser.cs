/*
 * Gives a generated text-template class, derived from DatabaseUserBase, a Config supplied when it
 * is built. Warning 1591 about undocumented public members stays off until the closing restore.
 */
#pragma warning disable 1591

namespace CalroRel.CodeGeneration.Templates.Database
{
	using CalroRel.DataSynchronization;
	using CalroRel.DataSynchronization.Providers;

#line default
#line hidden
	
	/// <summary>
	/// Class to produce the template output
	/// </summary>
	
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.TextTemplating", "11.0.0.0")]
	public partial class DatabaseUser : DatabaseUserBase
	{
#line hidden

		private Config config;

		/// <summary>
		/// Keeps the reference without a null check, so null is accepted.
		/// </summary>
		public DatabaseUser(Config config)
		{
			this.config = config;
		}
	}

#line default
#line hidden
}
#pragma warning restore 1591
