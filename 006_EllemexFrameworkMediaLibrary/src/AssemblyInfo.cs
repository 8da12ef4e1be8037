[assembly: System.Data.Objects.DataClasses.EdmSchema]
