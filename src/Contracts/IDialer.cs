using System.Threading.Tasks;

namespace TorbeRo.Contracts
{
    /// <summary>
    /// Dials a number on the phone; each platform hands it in through DependencyService.
    /// </summary>
    public interface IDialer
    {
        Task DialAsync(string number);
    }
}
