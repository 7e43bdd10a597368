/*
 * Quest status codes start at 1, so zero, the default value, is unnamed.
 */
namespace IxbeLor.Quests.Communication
{
    public enum QuestMetagameStatus
    {
        InProgress = 1,
        Completed = 2,
        Revealed = 3
    }
}
