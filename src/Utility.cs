// The Utility namespace: ObjectivesSystemController names it in a using directive but uses
// nothing from it, so it is declared here, empty, for that directive to find.
namespace Utility
{
}
