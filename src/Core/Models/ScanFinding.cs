namespace Lordabex.Core.Models
{
}
