/*
 * Converts the Data and parameter lists between a flat JSON array and a List<object> of boxed
 * primitives. Reading stores each number as the first of int, long, double or decimal that accepts
 * it, keeps strings, booleans and nulls, and rejects nested arrays or objects. Writing maps each
 * known runtime type back to the matching JSON value and passes any other type to the serializer.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
namespace PrimeWrapper
{
         public class ObjectListConverter : JsonConverter<List<object>>
        {
            public override List<object> Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                // The reader starts on the property's first token, so a JSON null or scalar fails
                // here rather than becoming an empty list.
                if (reader.TokenType != JsonTokenType.StartArray)
                {
                    throw new JsonException($"Expected StartArray token but found {reader.TokenType}");
                }

                var list = new List<object>();
                
                // Each Read moves to the next element; the method returns with the reader on the
                // matching EndArray, where the serializer expects a converter to stop.
                while (reader.Read())
                {
                    if (reader.TokenType == JsonTokenType.EndArray)
                    {
                        return list;
                    }

                    switch (reader.TokenType)
                    {
                        case JsonTokenType.Number:
                            // For example 42 becomes int, 3000000000 becomes long because it
                            // overflows int, and 1.5 becomes double, so consumers can see
                            // different boxed types for the same label.
                            if (reader.TryGetInt32(out int intValue))
                                list.Add(intValue);
                            else if (reader.TryGetInt64(out long longValue))
                                list.Add(longValue);
                            else if (reader.TryGetDouble(out double doubleValue))
                                list.Add(doubleValue);
                            else
                                list.Add(reader.GetDecimal());
                            break;
                        
                        case JsonTokenType.String:
                            list.Add(reader.GetString());
                            break;
                        
                        case JsonTokenType.True:
                            list.Add(true);
                            break;
                        
                        case JsonTokenType.False:
                            list.Add(false);
                            break;
                        
                        case JsonTokenType.Null:
                            list.Add(null);
                            break;
                        
                        default:
                            // Nested arrays or objects are refused, so a payload like [1,[2]]
                            // throws instead of being read.
                            throw new JsonException($"Unexpected token type in data array: {reader.TokenType}. " +
                                "Only primitive types (numbers, strings, booleans, null) are supported.");
                    }
                }

                // Reached only if the input runs out before the array closes.
                throw new JsonException("Unexpected end of JSON data. Expected EndArray token.");
            }

            public override void Write(Utf8JsonWriter writer, List<object> value, JsonSerializerOptions options)
            {
                writer.WriteStartArray();

                foreach (var item in value)
                {
                    switch (item)
                    {
                        // Null is handled before the fallback because it has no runtime type for
                        // GetType to report.
                        case null:
                            writer.WriteNullValue();
                            break;
                        case int intVal:
                            writer.WriteNumberValue(intVal);
                            break;
                        case long longVal:
                            writer.WriteNumberValue(longVal);
                            break;
                        case double doubleVal:
                            writer.WriteNumberValue(doubleVal);
                            break;
                        case decimal decimalVal:
                            writer.WriteNumberValue(decimalVal);
                            break;
                        case float floatVal:
                            writer.WriteNumberValue(floatVal);
                            break;
                        case bool boolVal:
                            writer.WriteBooleanValue(boolVal);
                            break;
                        case string stringVal:
                            writer.WriteStringValue(stringVal);
                            break;
                        default:
                            // Fallback for unexpected types - try to serialize as-is
                            JsonSerializer.Serialize(writer, item, item.GetType(), options);
                            break;
                    }
                }

                writer.WriteEndArray();
            }
        }

}
