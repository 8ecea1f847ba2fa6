namespace Quest
{
    /// <summary>
    /// パネルのボタン: what dmPanelController asks of a summon or master-skill button. A button is
    /// clicked, then one chip per ChipPosSelectCount is selected on the floor, then it is
    /// committed (or cancelled).
    /// </summary>
    public interface dmButton
    {
        void Instantiate();
        void ClearObject(dmQuest quest);

        bool CanClickable(dmQuest quest);
        bool CanReselect(dmQuest quest);
        bool CanSelectable(dmQuest quest, dmFloor floor, dmChipPos pos, int index);
        int ChipPosSelectCount();
        void SetGrayoutMode(dmQuest quest, bool grayout);

        void Select(dmQuest quest, dmFloor floor, dmChipPos pos, int index);
        void Display(dmQuest quest, dmFloor floor, dmChipPos pos, int index);
        void Exec(dmQuest quest, dmFloor floor, dmChipPos pos, bool selected, int index);
        void Commit(dmQuest quest);
        void Cancel(dmQuest quest);

        void ExecContinue(dmQuest quest);
        void ExecFinish(dmQuest quest);
        void SetMeasureTrigger(dmQuest quest);
    }
}
