using Xamarin.Forms;

namespace BrareRix.Effects
{
    /// <summary>
    /// UnderLine Effect
    /// </summary>
    public class UnderlineEffect : RoutingEffect
    {
        /// <summary>
        /// Effect Namespace
        /// </summary>
        public const string EffectNamespace = "Example";

        /// <summary>
        /// Ctor
        /// </summary>
        public UnderlineEffect() 
            : base($"{EffectNamespace}.{nameof(UnderlineEffect)}")
        {
        }
    }
}
