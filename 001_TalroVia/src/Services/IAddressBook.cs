/*
 * A service contract that returns Contacter entries asynchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TalroVia.Models;

namespace TalroVia.Services
{
    public interface IAddressBook
    {
        Task<IEnumerable<Contacter>> GetContactors();
    }
}
