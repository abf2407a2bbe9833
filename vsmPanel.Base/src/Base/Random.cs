using System;

namespace vsmPanel.Base
{
	/// <summary>
	/// Provides the static instance of .NET Random class.
    /// Use this instance through the whole application.
	/// </summary>
	public static class Random
	{
		/// <summary>
		/// Shared instance created on first use; Lazy&lt;T&gt; defaults to thread-safe creation.
		/// </summary>
		private static Lazy<global::System.Random> s_random = Lazy.Let(() => { return new global::System.Random(); });

        /// <summary>
        /// The static instance of .NET Random class.
        /// Use this instance through the whole application.
        /// </summary>
		public static System.Random Instance
		{
			get { return s_random.Value; }
		}
	}
}
