// Stand-in for the MitaNex API server: reads a form response of a submission as its kind, told by the value it carries.
using MitaNex.Mobile.Models.API.RequestModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MitaNex.Server.Json;

internal sealed class FormResponseConverter : JsonConverter
{
    private static readonly (string Property, Type Kind)[] _kinds =
    [
        ("TextValue", typeof(TextFormResponseInsertUpdateRequestModel)),
        ("NoteValue", typeof(NoteFormResponseInsertUpdateRequestModel)),
        ("NumberValue", typeof(NumberFormRepsonseInsertUpdateRequestModel)),
        ("CurrencyValue", typeof(CurrencyFormResponseInsertUpdateRequestModel)),
        ("CalculationValue", typeof(CalculationFormResponseInsertUpdateRequestModel)),
        ("DateValue", typeof(DateFormResponseInsertUpdateRequestModel)),
        ("TimeValue", typeof(TimeFormResponseInsertUpdateRequestModel)),
        ("DateTimeValue", typeof(DateTimeFormResponseInsertUpdateRequestModel)),
        ("LatitudeValue", typeof(LocationFormResponseInsertUpdateRequestModel)),
        ("TimerStarted", typeof(TimerFormResponseInsertUpdateRequestModel)),
        ("PhotoCount", typeof(PhotoFormResponseInsertUpdateRequestModel)),
        ("IsSignature", typeof(SignatureFormResponseInsertUpdateRequestModel)),
        ("VideoFileName", typeof(VideoFormResponseInsertUpdateRequestModel)),
        ("GlobalDataFieldOptionReferenceIds", typeof(GlobalDataFieldOptionFormResponseInsertUpdateRequestModel)),
        ("OptionReferenceIds", typeof(MultipleOptionFormResponseInsertUpdateRequestModel)),
        ("SetValueOptionReferenceId", typeof(SetValueFormResponseInsertUpdateRequestModel)),
        ("OptionReferenceId", typeof(SingleOptionFormResponseInsertUpdateRequestModel)),
        ("Value", typeof(DateCalculationFormResponseInsertUpdateRequestModel))
    ];

    public override bool CanWrite => false;

    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(BaseFormResponseInsertUpdateRequestModel);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
        {
            return null;
        }

        var response = JObject.Load(reader);
        foreach (var (property, kind) in _kinds)
        {
            if (response.Property(property, StringComparison.OrdinalIgnoreCase) != null)
            {
                return response.ToObject(kind, serializer);
            }
        }
        throw new JsonSerializationException($"Unknown kind of form response for field {response.Value<string>("FieldReferenceId")}");
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        throw new NotSupportedException();
    }
}
