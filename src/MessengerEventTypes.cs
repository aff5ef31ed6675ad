/*
 * Defines six event-name strings for getting and setting the hold, aim and trigger grading values,
 * where each get name has a matching set name.
 */
using UnityEngine;
using UnityEngine.UI;

public static class MessengerEventTypes {

    public const string GRADING_GET_HOLD = "grading_get_hold";
    public const string GRADING_GET_AIM = "grading_get_aim";
    public const string GRADING_GET_TRIGGER = "grading_get_trigger";
    public const string GRADING_SET_HOLD = "grading_set_hold";
    public const string GRADING_SET_AIM = "grading_set_aim";
    public const string GRADING_SET_TRIGGER = "grading_set_trigger";
}
