/*
 * Empty marker for the Biz and Func creators that EntityCreatorFactory keeps per module.
 */
namespace Telredor.TT
{
    public interface IEntityCreator
    {
    }
}
