/*
 * Adds nothing to ResImgConverterBase; it only exposes it in this namespace.
 */
using AsNum.XFControls.Converters;

namespace TalroVia.Converters
{
    public class ResImgConverter: ResImgConverterBase
    {
    }
}
