/*
 * Command type with an empty constructor and no other members.
 */
namespace Calmeno.Editor.Commands
{
    public class OpenProject : CommandBase
    {
        public OpenProject()
        {
            

        }




    }
}
