/*
 * Wraps an EcDto as Model; the parameterless constructor supplies a new empty EcDto.
 */
namespace TalroVia.Service.Entity
{
    public class EcDtoEx
    {
        public EcDtoEx()
        {
            Model = new EcDto();
        }
        public EcDtoEx(EcDto model)
        {
            Model = model;
        }

        public EcDto Model { get; set; }

    }
}
