/*
 * Declares reading the maximum length allowed for a contractor shortcut.
 */
namespace Sage.PL.Common.Business.Interfaces.Settings.Repositories
{
    public interface IParametersRepository
    {
        int MaxContractorShortcutLength();
    }
}
