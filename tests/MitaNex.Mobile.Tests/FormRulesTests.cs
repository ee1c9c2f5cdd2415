/*
 * Checks form rules without the app running. Fields are built straight from field definitions,
 * their answers written into submission fields and mapped to API requests through Mapper, then
 * read back by building a new field over the same stored values. Definition makes a definition
 * with new reference IDs on each call, Upload writes a field's answer and maps it, and AsSynced
 * copies the stored answer into the shape the mapper sends. Other tests map server models into
 * database rows and run BranchingAndCalculationsEvaluator and DateCalculationHelper over answers
 * set by hand.
 */
using MitaNex.Mobile.Constants;
using MitaNex.Mobile.Enums;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Mapping;
using MitaNex.Mobile.Models.API.ResponseModel;
using MitaNex.Mobile.Models.Database;
using MitaNex.Mobile.Models.Domain.Forms;
using Request = MitaNex.Mobile.Models.API.RequestModel;
using Synced = MitaNex.Mobile.Models.Database.Extensions.DataCollectorSubmissionField;

namespace MitaNex.Mobile.Tests;

/// <summary>
/// The rules a record rests on: each kind of field keeps its answer from the form to the database and the server and back,
/// the server's forms and answers map onto the database, and branching and calculations follow the answers.
/// </summary>
public class FormRulesTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own submission ID.
    /// </summary>
    private readonly string _submission = Guid.NewGuid().ToString();

    [Fact]
    public void Each_kind_of_field_keeps_its_answer_through_saving_uploading_and_reloading()
    {
        // The text passes unchanged through the upload and through a reload from the stored
        // submission field.
        var text = new TextField(Definition(DataCollectorControlType.Text), null, _submission, null) { Value = "12 High St" };
        Assert.Equal("12 High St", Upload<Request.TextFormResponseInsertUpdateRequestModel>(text).TextValue);
        Assert.Equal("12 High St", new TextField(text.DataCollectorField, null, text.DataCollectorSubmissionField).Value);

        // A date keeps only its day: a value at 15:30 uploads and reloads as midnight of the same
        // day.
        var date = new DateField(Definition(DataCollectorControlType.Date), null, _submission, null) { Value = new DateTime(2026, 12, 10, 15, 30, 0) };
        Assert.Equal(new DateTime(2026, 12, 10), Upload<Request.DateFormResponseInsertUpdateRequestModel>(date).DateValue);
        Assert.Equal(new DateTime(2026, 12, 10), new DateField(date.DataCollectorField, null, date.DataCollectorSubmissionField).Value);

        // A date and time keeps minutes but not seconds: 15:30:45 reloads as 15:30:00, and the
        // upload holds that local time converted to UTC.
        var when = new DateTimeField(Definition(DataCollectorControlType.DateAndTime), null, _submission, null) { Value = new DateTime(2026, 12, 10, 15, 30, 45) };
        Assert.Equal(TimeZoneInfo.ConvertTimeToUtc(new DateTime(2026, 12, 10, 15, 30, 0), TimeZoneInfo.Local), Upload<Request.DateTimeFormResponseInsertUpdateRequestModel>(when).DateTimeValue);
        Assert.Equal(new DateTime(2026, 12, 10, 15, 30, 0), new DateTimeField(when.DataCollectorField, null, when.DataCollectorSubmissionField).Value);

        var start = new TimeField(Definition(DataCollectorControlType.Time), null, _submission, null) { Value = new TimeSpan(7, 45, 12) };
        // Called only to write the answer into the submission field; the request itself is not
        // checked.
        Upload<Request.TimeFormResponseInsertUpdateRequestModel>(start);
        // Seconds are dropped here too: 07:45:12 reloads as 07:45:00.
        Assert.Equal(new TimeSpan(7, 45, 0), new TimeField(start.DataCollectorField, null, start.DataCollectorSubmissionField).Value);

        var count = new NumberField(Definition(DataCollectorControlType.Number), null, _submission, null) { Value = 3.5m };
        Assert.Equal(3.5m, Upload<Request.NumberFormRepsonseInsertUpdateRequestModel>(count).NumberValue);

        var red = new SelectOption { ReferenceID = Guid.NewGuid(), Title = "Red" };
        var blue = new SelectOption { ReferenceID = Guid.NewGuid(), Title = "Blue" };
        var colours = new MultiSelectField(Definition(DataCollectorControlType.MultipleSelect), _submission, null, [red, blue]) { Value = [red, blue] };
        // The request holds the picked options as a map from reference ID to title.
        Assert.Equal("Blue", Upload<Request.MultipleOptionFormResponseInsertUpdateRequestModel>(colours).Options[blue.ReferenceID]);
        // Reloaded, the titles read "Blue, Red", which is not the order in which they were picked.
        Assert.Equal("Blue, Red", new MultiSelectField(colours.DataCollectorField, colours.DataCollectorSubmissionField, [red, blue]).TextValue);

        var note = new NoteField(Definition(DataCollectorControlType.Note), _submission, null) { Value = "first line\nsecond line" };
        // Line breaks in a note reach the request unchanged.
        Assert.Equal("first line\nsecond line", Upload<Request.NoteFormResponseInsertUpdateRequestModel>(note).NoteValue);
    }

    [Fact]
    public void A_chosen_option_from_the_server_reaches_the_form_and_goes_back_unchanged()
    {
        var yes = new SelectOption { ReferenceID = Guid.NewGuid(), Title = "Yes" };
        var no = new SelectOption { ReferenceID = Guid.NewGuid(), Title = "No" };
        var definition = Definition(DataCollectorControlType.Select);
        var response = new FormResponseModel
        {
            FormResponseReferenceId = Guid.NewGuid(), DataCollectorSubmissionLocalReferenceID = Guid.NewGuid(),
            FieldReferenceId = Guid.Parse(definition.DataCollectorFieldReferenceID), LastUpdatedTimeStamp = DateTime.UtcNow, TimeZone = "UTC"
        };

        // The chosen option arrives beside the response rather than inside it, and Mapper joins
        // the two into one stored row.
        var stored = Mapper.ToDatabase(response, [new FormResponseOptionModel { OptionReferenceId = yes.ReferenceID, OptionValue = "Yes" }], Guid.NewGuid());
        var field = new SelectField(definition, stored, [yes, no]);

        // Building the field over the stored row and the offered options resolves the stored
        // option back to the Yes option.
        Assert.Equal(yes.ReferenceID, field.Value.ReferenceID);
        Assert.True(stored.PopulatedForLock);
        // Mapping back must give a single-option request with the same reference ID and title.
        var request = Assert.IsType<Request.SingleOptionFormResponseInsertUpdateRequestModel>(Mapper.ToAPIRequest(AsSynced(field)));
        Assert.Equal((yes.ReferenceID, "Yes"), (request.OptionReferenceId, request.OptionValue));

        // an option the form no longer offers stays on the record, marked as such
        Assert.True(new SelectField(definition, stored, [no]).Value.IsDeprecated);
    }

    [Fact]
    public void A_form_from_the_server_becomes_the_rows_the_database_keeps()
    {
        var form = new FormModel { FormReferenceId = Guid.NewGuid(), SummaryFields = [] };
        var fieldReference = Guid.NewGuid();
        var section = Guid.NewGuid();

        // The server sends the control type as a name, and the row stores it as the enum's number.
        var field = Mapper.ToDatabase(new FieldModel { FieldReferenceId = fieldReference, SectionReferenceId = section, Title = "Kind", DataCollectorControlType = "Select", Mandatory = true, SortOrder = 2 }, form);
        var rule = Mapper.ToDatabase(new RuleModel
        {
            FieldReferenceId = fieldReference, OperatorType = new OperatorTypeModel { Reference = "EqualsTo" }, FieldValue = "Yes",
            RuleSectionReferenceIds = [section], RuleFieldReferenceIds = [], OrderIndex = 1
        }, form.FormReferenceId);

        Assert.Equal((int)DataCollectorControlType.Select, field.FieldType);
        // The row's unique key joins the form and field references with an underscore.
        Assert.Equal($"{form.FormReferenceId}_{fieldReference}", field.UniqueKey);
        Assert.True(field.IsMandatory);
        Assert.Equal((int)RuleOperator.EqualsTo, rule.OperatorType);
        // With a single section, the stored list of section IDs is that one ID alone.
        Assert.Equal(section.ToString(), rule.SectionReferenceIDs);
    }

    [Fact]
    public void A_section_shows_only_for_the_chosen_answer_and_calculations_follow_their_sources()
    {
        var yes = new SelectOption { ReferenceID = Guid.NewGuid(), Title = "Yes" };
        var no = new SelectOption { ReferenceID = Guid.NewGuid(), Title = "No" };
        var gate = new SelectField(Definition(DataCollectorControlType.Select), _submission, null, [yes, no]);
        var count = new NumberField(Definition(DataCollectorControlType.Number), null, _submission, null);
        // The rules run in SortOrder: the count field's value is multiplied by the fixed value 2,
        // which gives the result.
        var doubled = new CalculationField(Definition(DataCollectorControlType.Calculation),
        [
            new DataCollectorFieldCalculationRule { SortOrder = 1, SourceFieldReferenceId = count.DataCollectorField.DataCollectorFieldReferenceID, Operator = "Multiply" },
            new DataCollectorFieldCalculationRule { SortOrder = 2, FixedValue = 2, Operator = "Result" }
        ], _submission, null);
        var extra = Guid.NewGuid();
        // The single rule shows the Extra section only while the gate field equals Yes.
        var evaluator = new BranchingAndCalculationsEvaluator(
            [new SectionRule { FieldReferenceId = gate.DataCollectorField.DataCollectorFieldReferenceID, Operator = RuleOperator.EqualsTo, FieldValue = "Yes", Sections = [extra.ToString()] }],
            [
                new Section { ID = Guid.NewGuid(), InstanceID = Guid.NewGuid(), Title = "Gate", Fields = [gate] },
                new Section { ID = extra, InstanceID = Guid.NewGuid(), Title = "Extra", Fields = [count, doubled] }
            ], false, false);

        // With the gate unanswered the rule does not hold, so Extra is hidden.
        Assert.Contains(extra.ToString(), evaluator.EvaluateBranching().SectionsToHide);

        gate.Value = yes;
        count.Value = 21;
        // After Yes and a count of 21, the evaluation shows Extra and the calculation reads 21 × 2
        // = 42.
        var result = evaluator.EvaluateBranching();
        Assert.Contains(extra.ToString(), result.SectionsToShow);
        Assert.DoesNotContain(extra.ToString(), result.SectionsToHide);
        Assert.Equal(42m, doubled.Value);

        // answering No would hide a section that holds answers: the form warns before it happens, without changing the answer
        Assert.True(evaluator.WillUpdateHidePopulatedField(gate, no, false));
        Assert.Same(yes, gate.Value);
    }

    [Fact]
    public void A_date_calculation_counts_working_days_and_can_leave_out_the_first_day()
    {
        var friday = new DateTime(2026, 12, 4);
        var tuesday = new DateTime(2026, 12, 8);

        // Friday to the following Tuesday counts both ends: Friday, Saturday, Sunday, Monday and
        // Tuesday make 5 days.
        Assert.True(DateCalculationHelper.CalculateValue("Date", friday, nameof(DateCalculationOperator.Subtract), tuesday, nameof(DateCalculationOperator.Result), false, false, out var allDays));
        Assert.Equal("5 days", allDays);
        // Lowercase operator names are accepted, and counting only working days drops Saturday and
        // Sunday, which leaves 3.
        DateCalculationHelper.CalculateValue("Date", friday, "subtract", tuesday, "result", true, false, out var workingDays);
        Assert.Equal("3 days", workingDays);
        // With the dates swapped and the first day left out, the working-day count is 2.
        DateCalculationHelper.CalculateValue("Date", tuesday, "Subtract", friday, "Result", true, true, out var afterTheFirst);
        Assert.Equal("2 days", afterTheFirst);
        // With Result first and Subtract second the helper returns false.
        Assert.False(DateCalculationHelper.CalculateValue("Date", friday, "Result", tuesday, "Subtract", false, false, out _));
    }

    /// <summary>
    /// Each call mints new reference IDs, so fields made within one test never share a key; every
    /// definition is marked copyable.
    /// </summary>
    private static DataCollectorField Definition(DataCollectorControlType kind) => new()
    {
        UniqueKey = Guid.NewGuid().ToString(), DataCollectorFieldReferenceID = Guid.NewGuid().ToString(), Title = kind.ToString(), FieldType = (int)kind, IsCopyable = true
    };

    private static T Upload<T>(Field field) where T : Request.BaseFormResponseInsertUpdateRequestModel
    {
        // Must run first, because it writes the field's value into the submission field that
        // AsSynced reads.
        field.UpdateDataCollectorSubmissionField();
        // The type check confirms that Mapper picked the request type that matches the field's
        // kind.
        return Assert.IsType<T>(Mapper.ToAPIRequest(AsSynced(field)));
    }

    /// <summary>The saved answer as the sync reads it back from the database to send it.</summary>
    private static Synced AsSynced(Field field) => new()
    {
        FieldType = field.DataCollectorField.FieldType,
        SubmissionValue = field.DataCollectorSubmissionField.SubmissionValue,
        DataCollectorFieldReferenceID = field.DataCollectorField.DataCollectorFieldReferenceID,
        ClientUpdatedTimeStamp = field.DataCollectorSubmissionField.ClientUpdatedTimeStamp,
        ClientUpdatedTimeZone = field.DataCollectorSubmissionField.ClientUpdatedTimeZone,
        SectionInstanceID = field.DataCollectorSubmissionField.SectionInstanceID
    };
}
