/*
 * Empty contract with no members, used only as a service type.
 */
namespace Telredor.AppFx.Services
{
    public interface IMessageService
    {
    }
}
