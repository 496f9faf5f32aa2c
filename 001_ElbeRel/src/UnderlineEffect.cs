/*
 * Declares a Xamarin.Forms routing effect whose resolution id is
 * "UnderlineEffect.UnderlineEffect".
 */
using Xamarin.Forms;

namespace ElbeRel
{
    public class UnderlineEffect : RoutingEffect
    {
        public const string EffectNamespace = "UnderlineEffect";

        /// <summary>
        /// RoutingEffect resolves only platform effects exported under exactly this group-dot-name
        /// id.
        /// </summary>
        public UnderlineEffect() : base($"{EffectNamespace}.UnderlineEffect")
        { }
    }

}
