/*
 * Pairs a display name with a Type in an immutable record.
 */
namespace IxviVelStudio2.Models;

public record AnnotationsItem(string Name, Type Annotation);
